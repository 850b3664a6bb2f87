/*
 * Defines what every line source provides: opening, reading lines one at a time or by number,
 * disposing, and reporting image metadata such as dot counts, resolution, bytes per line, bits per
 * pixel, color map and file name. Subclasses implement the four abstract members and fill the
 * protected fields the properties return, and CopyMetadata lets one source take over another's
 * metadata. ImageLineSourceInfoPacket carries a smaller metadata set as a serializable value.
 */
using System;
using System.Drawing;
using System.Runtime;

namespace VeltaDex.Image
{
    /// <summary>
    /// Deriving from MarshalByRefObject means callers in another application domain hold a proxy to
    /// the source rather than a copy.
    /// </summary>
    public abstract class ImageLineSource : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Static, so this one lock object is shared by every instance of every subclass in the
        /// process.
        /// </summary>
        protected static object readSyncLock = new object();

        protected ColorMap colorMap;
        protected long hDots;
        protected long vDots;
        protected int hBytes;
        protected string fileName;
        protected string filePath;
        protected Bitmap preview;
        protected bool isMaskFile;
        protected bool opened;
        protected UInt64 sourceSizeBytes;
        protected double hDotsPerInch;
        protected double vDotsPerInch;
        /// <summary>
        /// Position for sequential reads; AdvanceToLine only sets it, and how reads use it is left
        /// to the subclass.
        /// </summary>
        protected long lineIndex;
        protected int bpp;

        public abstract void Dispose();
        public abstract bool Open();
        public abstract bool ReadNextLine(out ImageLine imageLine);
        public abstract bool ReadLine(int lineNumber, out ImageLine imageLine);

        public ImageLineSource()
        {
        }

        public virtual bool ReadLine(long lineNumber, out ImageLine imageLine)
        {
            // The long overload casts to int and forwards to the abstract int overload.
            return ReadLine((int)lineNumber, out imageLine);
        }
        public virtual void AdvanceToLine(int lineNumber)
        {
            lineIndex = lineNumber;
        }

        public virtual void AdvanceToLine(long lineNumber)
        {
            lineIndex = lineNumber;
        }

        public virtual ColorMap GetColorMap()
        {
            return colorMap;
        }

        /// <summary>
        /// Copies metadata only: lineIndex and opened are not taken over, so the receiving source
        /// keeps its own read position and open state. The preview Bitmap is shared by reference,
        /// and the color map comes from the other source's GetColorMap, so an override there is
        /// honored.
        /// </summary>
        protected virtual void CopyMetadata(ImageLineSource fromSource)
        {
            this.hDots = fromSource.hDots;
            this.vDots = fromSource.vDots;
            this.hDotsPerInch = fromSource.hDotsPerInch;
            this.vDotsPerInch = fromSource.vDotsPerInch;
            bpp = fromSource.BitsPerPixel;
            fileName = fromSource.FileName;
            filePath = fromSource.FilePath;
            hBytes = fromSource.hBytes;
            sourceSizeBytes = fromSource.sourceSizeBytes;
            preview = fromSource.preview;
            colorMap = fromSource.GetColorMap();
            isMaskFile = fromSource.isMaskFile;
        }

        public virtual long HorizontalDots
        {
            get { return hDots; }
        }

        public virtual long VerticalDots
        {
            get { return vDots; }
        }

        public virtual string FileName
        {
            get { return fileName; }
        }
        public virtual string FilePath
        {
            get { return filePath; }
        }
        public virtual Bitmap Preview
        {
            get { return preview; }
        }
        public virtual bool IsMaskFile
        {
            get { return isMaskFile; }
        }

        public virtual UInt64 SourceSizeBytes
        {
            get { return sourceSizeBytes; }
        }

        /// <summary>
        /// Bytes per line, from hBytes; ImageCache uses it to size blank channels.
        /// </summary>
        public long LineLengthBytes
        {
            get { return hBytes; }
        }

        public virtual double HorizontalDotsPerInch
        {
            get { return hDotsPerInch; }
        }

        public virtual double VerticalDotsPerInch
        {
            get { return vDotsPerInch; }
        }

        public bool IsOpen
        {
            get
            {
                return opened;
            }
        }

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual string Header
        {
            get
            {
                return null;
            }
        }

        public int BitsPerPixel
        {
            get
            {
                return bpp;
            }
        }

    }

    /// <summary>
    /// Serializable, so unlike the MarshalByRefObject source it is copied by value when passed
    /// across a remoting boundary; the ColorMap it holds must be serializable too for that to
    /// succeed.
    /// </summary>
    [Serializable]
    public class ImageLineSourceInfoPacket
    {
        private int dpi;
        private string name;
        private long hDots;
        private long vDots;
        private ColorMap colorMap;

        public ImageLineSourceInfoPacket()
        {
        }

        public ImageLineSourceInfoPacket(int dpi, string name, long hDots, long vDots, ColorMap colorMap)
        {
            this.dpi = dpi;
            this.name = name;
            this.hDots = hDots;
            this.vDots = vDots;
            this.colorMap = colorMap;
        }

        public int DPI
        {
            get { return dpi; }
            set { dpi = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public long HDots
        {
            get { return hDots; }
            set { hDots = value; }
        }

        public long VDots
        {
            get { return vDots; }
            set { vDots = value; }
        }
        public ColorMap ColorMap
        {
            get { return colorMap; }
            set { colorMap = value; }
        }

    }
}

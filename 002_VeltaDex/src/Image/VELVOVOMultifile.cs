using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Xml;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
namespace VeltaDex.Image
{
    /// <summary>
    /// Implements multiple images in a single VELVOVO file using the 3.0 header for layers and a multi-file image global header.
    /// </summary>
    public class VELVOVOMultifile : IDisposable
    {
        protected string filePath;
        protected string imageName;
        protected double version;
        protected double hInches;
        protected double vInches;
        protected double xOffset;
        protected double yOffset;
        protected double hCopyGap;
        protected double vCopyGap;
        protected double mediaWidth;
        protected double mediaHeight;
        protected double mediaThickness;
        protected int imageCount;
        protected int hCopies;
        protected int vCopies;
        protected long globalPreviewSize;
        protected long firstImageOffset;

        protected readonly Dictionary<string, string> extrasCollection;
        protected bool opened;
        protected bool testPrint;

        protected Bitmap globalPreview;

        

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        public VELVOVOMultifile(string filePath)
        {
            this.filePath = filePath;
            this.imageCount = 0;
            // These defaults hold unless the header's copies block sets them.
            this.hCopies = 1; // each layer can only have 1 horizontal copy
            this.vCopies = 1; // each layer can only have 1 vertical copy
            this.hCopyGap = 0;
            this.vCopyGap = 0;
            this.firstImageOffset = 0;
            this.opened = false;
            this.testPrint = false;
            globalPreview = null;
            this.extrasCollection = new Dictionary<string, string>();
        }

        /// <summary>
        /// Only the preview is released here. Open and GetLayers close their own streams, and the
        /// returned layers are not disposed.
        /// </summary>
        public void Dispose()
        {
            
            if (globalPreview != null)
                globalPreview.Dispose();
        }

        /// <summary>
        /// Opens the file and sets up the necessary header values. If the file is already open, this call does nothing.
        /// </summary>
        public void Open()
        {
            if (!opened)
            {
                if (!File.Exists(filePath))
                    throw new FileNotFoundException(string.Format("File {0} does not exist.", filePath));

                string ext = Path.GetExtension(filePath);
                FileStream fs = null;
                XmlReader xr = null;
                StreamReader sr = null;
                                                        
                try
                {
                    fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    fs.Seek(0L, SeekOrigin.Begin);

                    // A single-byte encoding maps each file byte to one character.
                    sr = new StreamReader(fs, System.Text.Encoding.GetEncoding("ISO-8859-9"));


                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Only the leading header element is XML; binary data follows it. Fragment
                    // conformance and ReadSubtree stop the reader at the element's end, and
                    // CheckCharacters off keeps odd characters from throwing.
                    settings.ConformanceLevel = ConformanceLevel.Fragment;
                    settings.IgnoreWhitespace = false;
                    settings.IgnoreComments = true;
                    settings.CheckCharacters = false;

                    xr = XmlReader.Create(sr, settings);


                    xr.MoveToContent();

                    XmlReader globalReader = xr.ReadSubtree();
                    globalReader.MoveToContent();

                    string globalHeader = globalReader.ReadOuterXml();
                    // The header is taken as the first globalHeaderSize bytes of the file. The
                    // preview follows it, and the first layer follows the preview: a 812-byte
                    // header and 40000-byte preview put layers at 40812.
                    long globalHeaderSize = System.Text.Encoding.ASCII.GetByteCount(globalHeader);

                    ParseGlobalHeaderString(globalHeader);

                    // This must follow parsing, because globalPreviewSize comes from the header.
                    this.firstImageOffset = globalHeaderSize + globalPreviewSize;
                    if (this.globalPreviewSize > 0)
                        GetGlobalPreview(fs, globalHeaderSize, this.globalPreviewSize); //read the stream at an offset

                    this.opened = true;
                }
                catch (Exception ex)
                {
                    this.opened = false;
                    // Every failure, including a missing preview-size parse, is rethrown as
                    // XmlException carrying only the inner message.
                    throw new XmlException("Error reading the global header -- " + ex.Message);
                }
                finally
                {
                    if (xr != null)
                        xr.Close();

                    if (sr != null)
                        sr.Close();

                    if (fs != null)
                        fs.Close();
                }
            }
        }

        /// <summary>
        /// Reads the preview stream and decides whether it is a BMP or not.
        /// </summary>
        /// <param name="globalStream"></param>
        /// <param name="previewOffset"></param>
        /// <param name="previewSize"></param>
        private void GetGlobalPreview(FileStream globalStream, long previewOffset, long previewSize)
        {
            // The StreamReader has buffered ahead and moved the stream position, so an explicit
            // seek is needed before reading the preview.
            globalStream.Seek(previewOffset, SeekOrigin.Begin);

            try
            {
                byte[] data = new byte[previewSize];
                globalStream.Read(data, 0, (int)previewSize);
                MemoryStream previewStream = new MemoryStream(data);

                //Check to see if the data header is 'BM' for a bitmap. if so, use the Bitmap constructor.
                if (data[0] == 0x42 && data[1] == 0x4d)
                    globalPreview = new Bitmap(previewStream);
                else //use the binary formatter to parse out the data
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new PreviewSerializationBinder();
                    globalPreview = (Bitmap)bf.Deserialize(previewStream);
                }
                ImageFlags IF = (ImageFlags)globalPreview.Flags;
            }
            catch { this.globalPreview = null; }
        }

        /// <summary>
        /// Restricts deserialized preview data to bitmaps.
        /// </summary>
        private sealed class PreviewSerializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the Bitmap and byte array type names bind. Any other name throws, and the
                // caller's catch turns that into a null preview.
                if (typeName == typeof(Bitmap).FullName)
                    return typeof(Bitmap);
                if (typeName == typeof(byte[]).FullName)
                    return typeof(byte[]);

                throw new SerializationException("Unexpected type in preview data: " + typeName);
            }
        }

        /// <summary>
        /// Parses the global header string out.
        /// </summary>
        /// <param name="xmlHeader">The XML string that makes up the header.</param>
        private void ParseGlobalHeaderString(string xmlHeader)
        {
            XmlReader xr;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            settings.CheckCharacters = false;

            xr = XmlReader.Create(new StringReader(xmlHeader), settings);
            xr.MoveToContent();

            // Each case consumes its whole element, which moves the reader to the next sibling.
            // Element names match regardless of case. An unknown element at depth 0 is entered, so
            // the loop continues with its children; deeper unknown elements are skipped whole.
            while (xr.NodeType == XmlNodeType.Element)
            {
                switch (xr.Name.ToLowerInvariant())
                {
                    case "imagename": this.imageName = xr.ReadElementContentAsString(); break;
                    case "version": this.version = xr.ReadElementContentAsDouble(); break;
                    case "hinches": this.hInches = xr.ReadElementContentAsDouble(); break;
                    case "vinches": this.vInches = xr.ReadElementContentAsDouble(); break;
                    case "xoffset": this.xOffset = xr.ReadElementContentAsDouble(); break;
                    case "yoffset": this.yOffset = xr.ReadElementContentAsDouble(); break;
                    case "copies": ParseGlobalCopiesBlock(xr.ReadInnerXml()); break;
                    case "media": ParseGlobalMediaBlock(xr.ReadInnerXml()); break;
                    case "testprint": this.testPrint = xr.ReadElementContentAsBoolean(); break;
                    case "previewsize": this.globalPreviewSize = xr.ReadElementContentAsLong(); break;
                    case "extras": ParseGlobalExtrasBlock(xr.ReadInnerXml()); break;
                    default: if (xr.Depth == 0) xr.Read(); else xr.Skip(); break;
                }
            }
        }

        /// <summary>
        /// Parses the copies block in the global header.
        /// </summary>
        /// <param name="copyBlock">The global copy block to parse.</param>
        private void ParseGlobalCopiesBlock(string copyBlock)
        {
            XmlReader xr;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            settings.CheckCharacters = false;

            xr = XmlReader.Create(new StringReader(copyBlock), settings);
            xr.MoveToContent();

            while (xr.NodeType == XmlNodeType.Element)
            {
                switch (xr.Name.ToLowerInvariant())
                {
                    case "hcopies": this.hCopies = xr.ReadElementContentAsInt(); break;
                    case "vcopies": this.vCopies = xr.ReadElementContentAsInt(); break;
                    case "hcopygap": this.hCopyGap = xr.ReadElementContentAsDouble(); break;
                    case "vcopygap": this.vCopyGap = xr.ReadElementContentAsDouble(); break;
                    default: xr.Skip(); break;
                }
            }
        }

        /// <summary>
        /// Parses the media block in the global header.
        /// </summary>
        /// <param name="mediaBlock">The global media block to parse.</param>
        private void ParseGlobalMediaBlock(string mediaBlock)
        {
            XmlReader xr;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            settings.CheckCharacters = false;

            xr = XmlReader.Create(new StringReader(mediaBlock), settings);
            xr.MoveToContent();

            while (xr.NodeType == XmlNodeType.Element)
            {
                switch (xr.Name.ToLowerInvariant())
                {
                    case "mediawidth": this.mediaWidth = xr.ReadElementContentAsDouble(); break;
                    case "mediaheight": this.mediaHeight = xr.ReadElementContentAsDouble(); break;
                    case "mediathickness": this.mediaThickness = xr.ReadElementContentAsDouble(); break;
                    default: xr.Skip(); break;
                }
            }
        }

        /// <summary>
        /// Parses the extras collection; it puts no constraint on the content, and lets the
        /// user just fill it up with whatever values it feels necessary.
        /// </summary>
        /// <param name="extrasBlock">The extras block string to parse.</param>
        private void ParseGlobalExtrasBlock(string extrasBlock)
        {
            XmlReader xr;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            settings.CheckCharacters = false;

            xr = XmlReader.Create(new StringReader(extrasBlock), settings);
            xr.MoveToContent();

            // Names keep their original case, and each element's inner XML is stored as a string.
            // A repeated name makes Dictionary.Add throw, which Open rethrows as XmlException.
            while (xr.NodeType == XmlNodeType.Element)
                this.extrasCollection.Add(xr.Name, xr.ReadInnerXml());
        }

        /// <summary>
        /// Returns the layers as a list of VELVOVOFile3 objects or descendants, read one after another
        /// from the first image offset until the end of the file.
        /// </summary>
        /// <typeparam name="T">An VELVOVOFile descendant.</typeparam>
        /// <returns>A collection of VELVOVOFile objects. These are only valid while the multi-file exists.</returns>
        public List<T> GetLayers<T>()
            where T : VELVOVOFile3
        {
            if (!opened)
                throw new ApplicationException("A multi-layer file must be opened before its layers can be read.");
            
            List<T> layerList = new List<T>();
            T layer;
            long currentOffset = firstImageOffset;

            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            fs.Seek(currentOffset, SeekOrigin.Begin);
            // Probes for at least one more byte, so the loop ends at end of file. The seek below
            // discards the byte consumed here.
            while (fs.ReadByte() > -1)
            {
                // T must have a constructor taking (string, FileMode, FileAccess, long), or
                // Activator throws MissingMethodException.
                layer = (T)Activator.CreateInstance(typeof(T), filePath, FileMode.Open, FileAccess.Read, currentOffset);
                // The first layer that fails to open ends the list; layers found before it are
                // kept.
                if (!layer.Open())
                    break;
               
                layer.TestPrint = testPrint;
                layerList.Add(layer);
                // Layers are stored back to back: a layer at 40812 with ImageSizeBytes 1,000,000
                // puts the next at 1,040,812.
                currentOffset += (long)layer.ImageSizeBytes;

                fs.Seek(currentOffset, SeekOrigin.Begin);
            }
            fs.Close();
            // ImageCount stays 0 until GetLayers has run.
            imageCount = layerList.Count;

            return layerList;
        }

        

        #region public properties
        /// <summary>
        /// Quick reference to the preview image encapsulted in the multi-VELVOVO file; null if there is no preview.
        /// </summary>
        public Bitmap GlobalPreview
        {
            get { return globalPreview ; }
        }

        /// <summary>
        /// Quick reference to the number of images in the file.
        /// </summary>
        public int ImageCount
        {
            get { return this.imageCount; }
        }

        /// <summary>
        /// Indicates whether the file is open and readable.
        /// </summary>
        public bool IsOpen
        {
            get { return this.opened; }
        }

        /// <summary>
        /// Indicates whether this is a test print or not.
        /// </summary>
        public Boolean TestPrint
        {
            get { return this.testPrint; }
        }

        /// <summary>
        /// Image X offset from origin in inches.
        /// </summary>
        public double XOffset
        {
            get { return xOffset; }
        }

        /// <summary>
        /// Image Y offset from origin in inches.
        /// </summary>
        public double YOffset
        {
            get { return yOffset; }
        }

        /// <summary>
        /// Returns the width of a single layer in inches.
        /// </summary>
        public double Width
        {
            get
            {
                return hInches;
            }
        }

        /// <summary>
        /// Returns the height of a single layer in inches. 
        /// </summary>
        public double Height
        {
            get
            {
                return vInches;
            }
        }

        /// <summary>
        /// Total horizontal copies, including the base image.
        /// </summary>
        public int HorizontalCopies
        {
            get { return this.hCopies; }
        }

        /// <summary>
        /// Total vertical copies, including the base image.
        /// </summary>
        public int VerticalCopies
        {
            get { return this.vCopies; }
        }

        /// <summary>
        /// Gets the horizontal gap between copies of the image.
        /// </summary>
        public double HorizontalCopyGap
        {
            get { return this.hCopyGap; }
        }

        /// <summary>
        /// Gets the vertical gap between copies of the image.
        /// </summary>
        public double VerticalCopyGap
        {
            get { return this.vCopyGap; }
        }
        #endregion
    }
}

/*! \addtogroup VELVOVOFiles
 *  @{
 */

using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// This class is used to Read/Write VELVOVO (image) files.  It provides a base class
    /// for child classes.
    /// </summary>
    public class VELVOVOFile : IDisposable
    {
        /// <summary>
        /// Version 1 header VELVOVO file size: 512 bytes.
        /// </summary>
        protected static int Version1HeaderSize = 512;
        
        /// <summary>
        /// Version 2 header VELVOVO file size: 1024 bytes.
        /// </summary>
        protected static int Version2HeaderSize = 1024;
        
        /// <summary>
        /// Header size: 1024 bytes.
        /// </summary>
        protected static int MaximumHeaderSize  = 1024;
        
        /// <summary>
        /// Horizontal dots per inch.
        /// </summary>
        protected static double HDPI = 362.8571;
        /// <summary>
        /// Vertical dots per inch.
        /// </summary>
        protected static int   VDPI = 185;
        
        /// <summary>
        /// For binary read access to VELVOVO file.
        /// </summary>
        protected System.IO.BinaryReader fileIn;
        
        /// <summary>
        /// For binary write access to an VELVOVO file.
        /// </summary>
        protected System.IO.BinaryWriter fileOut;
        
        /// <summary>
        /// VELVOVO file stream.
        /// </summary>
        protected System.IO.FileStream velvovoStream;
        /// <summary>
        /// Mode to open the VELVOVO file.
        /// </summary>
        protected FileMode fileMode;
        /// <summary>
        /// Access to the VELVOVO file.
        /// </summary>
        protected FileAccess fileAccess;

        /// <summary>
        /// Byte array representing the header of an VELVOVO file.
        /// </summary>
        protected byte[] byteHeader;
        /// <summary>
        /// ASCII representation of the header.
        /// </summary>
        protected string stringHeader;
        /// <summary>
        /// Path to the VELVOVO file, can be used to reopen an image.
        /// </summary>
        protected string filePath;
        /// <summary>
        /// Name of the image, if applicable.
        /// </summary>
        protected string imageName;

        /// <summary>
        /// Horizontal image size in inches.
        /// </summary>
        protected double hInches;
        /// <summary>
        /// Vertical image size in inches.
        /// </summary>
        protected double vInches;
        /// <summary>
        /// Feed correction value.
        /// </summary>
        protected double mediaFeedCorrection;
        /// <summary>
        /// Image print margin.
        /// </summary>
        protected double printMargin;
        /// <summary>
        /// Media offset.
        /// </summary>
        protected double mediaOffset;
        /// <summary>
        /// VELVOVO version of the image.
        /// </summary>
        protected double version;

        /// <summary>
        /// Original horizontal dots of the image, valid for low resolution images.
        /// </summary>
        protected long origHDots;
        /// <summary>
        /// Original vertical dots of the image, valid for low resolution images.
        /// </summary>
        protected long origVDots;
        /// <summary>
        /// Length of the image in dots.
        /// </summary>
        protected long hDots;
        /// <summary>
        /// Height of the image in dots.
        /// </summary>
        protected long vDots;
        /// <summary>
        /// Type of VELVOVO file.
        /// </summary>
        protected long fileType;
        /// <summary>
        /// Number of copies of the image.
        /// </summary>
        protected long copies;
        /// <summary>
        /// Size of the header in bytes.
        /// </summary>
        protected long headerSize;
        /// <summary>
        /// Offset of the preview for an image.
        /// </summary>
        protected long previewOffset;
        /// <summary>
        /// Size of the preview block in bytes.
        /// </summary>
        protected long previewBlockSize;
        /// <summary>
        /// Universal panel control value.
        /// </summary>
        protected float panelControl;

        /// <summary>
        /// Dots per inch, horizontal density of the image.
        /// </summary>
        protected int DPI;
        /// <summary>
        /// Original DPI of the image.
        /// </summary>
        protected int origDPI;
        /// <summary>
        /// Speed used in the image.
        /// </summary>
        protected int speed;
        /// <summary>
        /// Number of passes over the image.
        /// </summary>
        protected int numPasses;
        /// <summary>
        /// True for unidirectional printing.
        /// </summary>
        protected int biDir;
        /// <summary>
        /// Justification setting.
        /// </summary>
        protected int justification;
        /// <summary>
        /// Media accuracy sensing.
        /// </summary>
        protected int mediaAccuracy;
        /// <summary>
        /// Print hold: only sufficient to print text.
        /// </summary>
        protected int fireFrequency;
        /// <summary>
        /// Percentage of drop of one color (in SC printing).
        /// </summary>
        protected int inkDensity;
        /// <summary>
        /// SC printing grouping enable.
        /// </summary>
        protected int aEnable;
        /// <summary>
        /// SC printing grouping enable.
        /// </summary>
        protected int bEnable;
        /// <summary>
        /// Type of image.
        /// </summary>
        protected int printMode;
        
        /// <summary>
        /// Horizontal scale factor.
        /// </summary>
        protected int xScaleFactor = 1;
        /// <summary>
        /// Vertical scale factor.
        /// </summary>
        protected int yScaleFactor = 1;

        /// <summary>
        /// Size of the image in bytes.
        /// </summary>
        protected ulong imageSizeBytes;
        /// <summary>
        /// Is the image a low resolution image?
        /// </summary>
        protected bool lowResFlag;
        
        /// <summary>
        /// Mapping of an index to a color.
        /// </summary>
        protected ColorMap colorMap;
        
        /// <summary>
        /// Protected default constructor, to prevent an object
        /// from being created without knowing what file to open.
        /// </summary>
        protected VELVOVOFile()
        {
        }

        /// <summary>
        /// Creates a new object with provided information.
        /// </summary>
        /// <param name="path">The file path to the VELVOVO file.</param>
        /// <param name="mode">The mode to open the VELVOVO file.</param>
        /// <param name="access">The access or accesses allowed to open the VELVOVO file.</param>
        public VELVOVOFile(string   path, 
                       FileMode mode, 
                       FileAccess access)
            
        {
            // The constructor only records the settings. Nothing is opened until Open is called.
            this.FilePath = path;
            lowResFlag = false;
            fileMode = mode;
            fileAccess = access;
            
            // Create default color mapping for files.
            colorMap = new ColorMap(new string[] { "cyan", "magenta", "yellow", "black" });

            previewOffset = 0;
            previewBlockSize = 0;
        }

        /// <summary>
        /// Creates an object from an existing file.
        /// </summary>
        /// <param name="path">The path of the VELVOVO file.</param>
        /// <param name="mode">The mode of the VELVOVO file.</param>
        /// <param name="access">The access of the VELVOVO file.</param>
        /// <param name="map">The colors to use in file access operations.</param>
        public VELVOVOFile(string   path,
                       FileMode mode,
                       FileAccess access,
                       ColorMap map)
            : this(path, mode, access)
        {
            // Replace the colorMap.
            colorMap = new ColorMap(map);
        }

        /// <summary>
        /// Creates an object from an existing file.
        /// </summary>
        /// <param name="path">The path of the VELVOVO file.</param>
        /// <param name="mode">The mode of the VELVOVO file.</param>
        /// <param name="access">The access of the VELVOVO file.</param>
        /// <param name="colors">The colors to use in file access operations.</param>
        public VELVOVOFile(string path,
                       FileMode mode,
                       FileAccess access,
                       string[] colors)
            : this(path, mode, access)
        {
            // Replace the colorMap.
            colorMap = new ColorMap(colors);
        }

        /// <summary>
        /// Creates an object from an existing file.
        /// </summary>
        /// <param name="path">The path of the VELVOVO file.</param>
        /// <param name="mode">The mode of the VELVOVO file.</param>
        /// <param name="access">The access of the VELVOVO file.</param>
        /// <param name="colors">The colors to use in file access operations.</param>
        public VELVOVOFile(string path,
                       FileMode mode,
                       FileAccess access,
                       List<string> colors)
            : this(path, mode, access)
        {
            // Replace the colorMap.
            colorMap = new ColorMap(colors);
        }
        #region Public properties
        
        /// <summary>
        /// The map's order defines the color index used in row offsets. Replacing it does not
        /// recompute ImageSizeBytes.
        /// </summary>
        public virtual ColorMap ColorMap
        {
            get { return colorMap; }
            set { colorMap = value; }
        }

        /// <summary>
        /// After a header is parsed this holds the scaled dot count, while OrigHDots keeps the
        /// stored width.
        /// </summary>
        public virtual long HorizontalDots
        {
            get { return hDots; }
            set { hDots = value; }
        }

        public virtual long VerticalDots
        {
            get { return vDots; }
            set { vDots = value; }
        }

        public virtual long OrigHDots
        {
            get { return origHDots; }
            set { origHDots = value; }
        }

        public virtual long OrigVDots
        {
            get { return origVDots; }
            set { origVDots = value; }
        }

        public virtual int DotsPerInch
        {
            get { return DPI; }
            set { DPI = value; }
        }

        public virtual int OrigDPI
        {
            get { return origDPI; }
            set { origDPI = value; }
        }
        
        public virtual string ImageName
        {
            get { return imageName;  }
            set { imageName = value; }
        }

        public virtual string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public virtual string Header
        {
            // Null until a header is read or copied.
            get { return stringHeader; }
        }

        /// <summary>
        /// Setting Version does not change headerSize, which is only set when a header is parsed.
        /// </summary>
        public virtual double Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Horizontal image size in inches.
        /// </summary>
        public virtual double HInches
        {
            get { return hInches; }
        }

        /// <summary>
        /// Vertical image size in inches.
        /// </summary>
        public virtual double VInches
        {
            get { return vInches; }
        }
        /// <summary>
        /// Size of the image in bytes (ie size of the file).
        /// </summary>
        public virtual ulong ImageSizeBytes
        {
            get { return imageSizeBytes; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Releases all resources used by this class.
        /// </summary>
        public virtual void Dispose()
        {
            // The null checks let Dispose run before Open, or when only one of the reader and
            // writer was created.
            if (fileIn != null)
            {
                fileIn.Close();
            }
            
            if (fileOut != null)
            {
                fileOut.Close();
            }
            
            if (velvovoStream != null)
            {
                velvovoStream.Close();
            }
        }

        /// <summary>
        /// Opens an VELVOVO file and reads the header.  Access is determined by the value
        /// of fileAccess.
        /// </summary>
        /// <returns>True if the header reads, False if the header couldn't be read.</returns>
        public virtual bool Open()
        {
            // FileShare.ReadWrite lets other handles read and write the file while this one is
            // open. FileStream throws if the file cannot be opened in the given mode, so Open
            // throws in that case rather than returning false. The reader and writer below share
            // this one stream and its position, which is why every read and write method seeks
            // first.
            velvovoStream = new System.IO.FileStream(filePath, fileMode, fileAccess, FileShare.ReadWrite);

            if ((fileAccess == FileAccess.Read) ||
                (fileAccess == FileAccess.ReadWrite))
            {
                fileIn = new System.IO.BinaryReader(velvovoStream);
            }

            if ((fileAccess == FileAccess.Write) ||
                (fileAccess == FileAccess.ReadWrite))
            {
                fileOut = new System.IO.BinaryWriter(velvovoStream);
            }

            // False here only means the header was not read. For write-only access the stream is
            // still open and usable.
            return ReadHeaderFromFile();
        }

        /// <summary>
        /// Reads the header of the VELVOVO file and stores it internally.
        /// </summary>
        /// <returns>True if the header was read.</returns>
        protected virtual bool ReadHeaderFromFile()
        {
            ASCIIEncoding encoder = new ASCIIEncoding();
            
            // Return always if not designated for read.
            if ((fileAccess != FileAccess.Read) &&
                (fileAccess != FileAccess.ReadWrite))
            {
                // For write-only access the header is never parsed, so headerSize stays 0 unless
                // CopyHeader is called.
                return false;
            }
                                    
            // Reset the file to read header info.
            velvovoStream.Seek(0, System.IO.SeekOrigin.Begin);

            // Read a header from the file.
            byteHeader = fileIn.ReadBytes(MaximumHeaderSize);
            // ReadBytes returns fewer than MaximumHeaderSize bytes for a short file, and a version
            // 1 file's 512 byte header is read together with the start of its image data. ASCII
            // decoding turns each byte into one character (bytes above 0x7F become '?'), so
            // positions in stringHeader match byte offsets in the file.
            stringHeader = encoder.GetString(byteHeader);
            
            // Find out what the header says to see what kind of image we are dealing with.
            ExtractHeaderInfo();

            // The clamp runs after ExtractHeaderInfo, so headerSize and the version-dependent
            // branches were chosen from the real value. Afterwards Version reports at least 5.0,
            // and WriteHeaderToFile writes that.
            if (version < 5.0)
            {
                version = 5.0;
            }

            return true;
        }

        /// <summary>
        /// Extracts specific portions from the header.  These items are then stored to
        /// be used by other methods.
        /// </summary>
        protected virtual void ExtractHeaderInfo()
        {
            imageName = ExtractString("IMAGE");
            
            // ExtractFloat returns -1 when the key is missing. The value also passes through
            // float, so "4.1" becomes about 4.0999999 as a double; the whole-number comparisons
            // below are unaffected.
            version = ExtractFloat("VERSION");

            // Only a parsed version of exactly 1 gets the 512 byte header. A missing VERSION key
            // (-1), or any other value, gets 1024.
            if (version == 1.0)
            {
                headerSize = Version1HeaderSize;
            }
            else
            {
                headerSize = Version2HeaderSize;
            }

            hDots = ExtractLong("HDOTS");
            vDots = ExtractLong("VDOTS");
            hInches = ExtractFloat("HINCHES");
            vInches = ExtractFloat("VINCHES");
            fileType = ExtractLong("FILETYPE");

            // A version below 2, including a missing key, takes the fixed defaults in the else
            // branch instead of reading the print settings.
            if (version >= 2)
            {
                speed = ExtractInt("SPEED");
                numPasses = ExtractInt("PASSES");
                biDir = ExtractInt("BIDIR");
                if (version == 3)
                {
                    // DPI is derived from the size here: 1800 dots over 10 inches gives 180.
                    // Convert.ToInt32 rounds to the nearest whole number with halves going to
                    // even, so 180.5 gives 180. An HINCHES of 0 gives infinity, and Convert throws
                    // OverflowException.
                    DPI = Convert.ToInt32(hDots / hInches);
                }
                else
                {
                    DPI = ExtractInt("DPI");
                }
                justification = ExtractInt("JUSTIFY");
                mediaFeedCorrection = ExtractFloat("CORRECTION");
                mediaAccuracy = ExtractInt("ACCURACY");
                copies = ExtractLong("COPIES");

                // Only these five header DPI values mark a file as low resolution and set the
                // scale applied to the dots below. Any other DPI keeps a scale of 1.
                switch (DPI)
                {
                    case 180:
                        lowResFlag = false;
                        xScaleFactor = 1;
                        yScaleFactor = 1;
                        break;
                    case 90:
                        lowResFlag = true;
                        xScaleFactor = 2;
                        yScaleFactor = 2;
                        break;
                    case 45:
                        lowResFlag = true;
                        xScaleFactor = 4;
                        yScaleFactor = 4;
                        break;
                    case 22:
                        lowResFlag = true;
                        xScaleFactor = 8;
                        yScaleFactor = 8;
                        break;
                    case 12:
                        lowResFlag = true;
                        xScaleFactor = 16;
                        yScaleFactor = 16;
                        break;
                    default:
                        lowResFlag = false;
                        xScaleFactor = 1;
                        yScaleFactor = 1;
                        break;
                }

                // The unscaled values are kept before the dots are multiplied. ReadLine,
                // ReadNativeLine and WriteLineCompress size stored rows from OrigHDots.
                origHDots = hDots;
                origVDots = vDots;
                origDPI = DPI;

                // Except for version 3, DPI reports 180 after parsing while origDPI keeps the
                // header value. A version 3 file keeps its derived DPI even when it is low
                // resolution.
                if (version != 3)
                {
                    DPI = 180;
                }

                // Example: a 90 DPI file with HDOTS 900 and VDOTS 400 reports 1800 by 800 dots
                // after this step.
                hDots *= xScaleFactor;
                vDots *= yScaleFactor;

                // These keys are only read for version 4 and up. Older files leave these fields at
                // their current values.
                if (version >= 4)
                {
                    panelControl = ExtractFloat("PANEL_CONTROL");
                    printMargin = ExtractFloat("MARGIN");
                    fireFrequency = ExtractInt("FIRE_FREQUENCY");
                    mediaOffset = ExtractFloat("MEDIA_OFFSET");
                    inkDensity = ExtractInt("INK_DENSITY");
                    aEnable = ExtractInt("A_ENABLE");
                    bEnable = ExtractInt("B_ENABLE");
                    printMode = ExtractInt("PRINT_MODE");
                }
            }
            else
            {
                speed = 7;
                numPasses = 4;
                biDir = 1;
                DPI = 180;
                justification = 1;
                mediaFeedCorrection = -0.04;
                mediaAccuracy = 1;

                origHDots = hDots;
                origVDots = vDots;
                // hDots is a long and HDPI a double, so this divides as double. For example, 3629
                // dots give about 10.0 inches.
                hInches = hDots / HDPI;
                // The cast is needed because VDPI is an int. Without it the division would
                // truncate, and 1900 dots would give 10 rather than about 10.27.
                vInches = (double)vDots / VDPI;
                xScaleFactor = 1;
                yScaleFactor = 1;
            }

            // Example: hDots 1000 and vDots 200 with 4 colors give (1000 + 7) / 8 = 125 bytes per
            // color row, and 125 * 200 * 4 = 100000 bytes. For version 2 and later, hDots and
            // vDots are already multiplied by the scale factors here. For a low resolution file
            // this is therefore the expanded size, not the bytes on disk.
            imageSizeBytes = ((ulong)hDots + 7) / 8 * (ulong)vDots * (ulong)colorMap.NumberOfColors;
        }

        /// <summary>
        /// Writes the header information to the VELVOVO file.
        /// </summary>
        /// <returns>True if the header was written.</returns>
        public virtual bool WriteHeaderToFile()
        {
            string header = "";

            // Return always if not designated for write.
            if ((fileAccess != FileAccess.Write) &&
                (fileAccess != FileAccess.ReadWrite))
            {
                return false;
            }

            // The written inches are always recomputed from the dot counts with HDPI and VDPI,
            // replacing any inches read from a header.
            hInches = hDots / HDPI;
            vInches = (double)vDots / VDPI;

            // Reset the file to write header info.
            velvovoStream.Seek(0, System.IO.SeekOrigin.Begin);

            // The text is written from offset 0 with no padding, so it must stay shorter than
            // headerSize or it runs into image data. A shorter header written over a longer one
            // leaves the old tail after the new lines.
            header += "VERSION=" + version + "\r\n";
            header += "IMAGE=" + imageName + "\r\n";
            header += "PANEL=" + panelControl + "\r\n";
            header += "HINCHES=" + hInches + "\r\n";
            header += "VINCHES=" + vInches + "\r\n";
            // After a header was parsed, hDots and vDots hold the scaled values, and DPI holds 180
            // except for version 3. A low resolution header is therefore written back with full
            // resolution dot counts.
            header += "HDOTS=" + hDots + "\r\n";
            header += "VDOTS=" + vDots + "\r\n";
            header += "FILETYPE=" + fileType + "\r\n";
            header += "SPEED=" + speed + "\r\n";
            header += "PASSES=" + numPasses + "\r\n";
            header += "BIDIR=" + biDir + "\r\n";
            header += "DPI=" + DPI + "\r\n";
            header += "JUSTIFY=" + justification + "\r\n";
            header += "CORRECTION=" + mediaFeedCorrection + "\r\n";
            header += "ACCURACY=" + mediaAccuracy + "\r\n";
            header += "COPIES=" + copies + "\r\n";
            header += "PANEL_CONTROL=" + panelControl + "\r\n";
            header += "MARGIN=" + printMargin + "\r\n";
            header += "FIRE_FREQUENCY=" + fireFrequency + "\r\n";
            header += "MEDIA_OFFSET=" + mediaOffset + "\r\n";
            header += "INK_DENSITY=" + inkDensity + "\r\n";
            header += "A_ENABLE=" + aEnable + "\r\n";
            header += "B_ENABLE=" + bEnable + "\r\n";
            header += "PRINT_MODE=" + printMode + "\r\n";

            fileOut.Write(Encoding.ASCII.GetBytes(header));
            fileOut.Flush();

            return true;
        }

        /// <summary>
        /// Copies the header from another VELVOVOFile.
        /// </summary>
        /// <param name="toCopy">The file to copy the file from.</param>
        public virtual void CopyHeader(VELVOVOFile toCopy)
        {
            // Copy the string header info.
            stringHeader = toCopy.Header;

            // Extract header info.
            ExtractHeaderInfo();
        }

        /// <summary>
        /// Returns a value that indicates whether the VELVOVOFile is valid.
        /// </summary>
        /// <returns>True if the file is valid, false otherwise.</returns>
        public virtual bool IsValid()
        {
            // Only the stream's existence is checked. A file opened write-only, or whose header
            // parsed to defaults, still counts as valid.
            if (velvovoStream == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the image size in physical units.
        /// </summary>
        /// <param name="horizontal">Inches in the horizontal direction.</param>
        /// <param name="vertical">Inches in the vertical direction.</param>
        public virtual void GetImageSize(ref double horizontal, ref double vertical)
        {
            horizontal = hInches;
            vertical   = vInches;
        }

        /// <summary>
        /// Returns a row in the image file extrapolated from its native
        /// format to the format used system wide.  Lines are processed
        /// by the colors in the image file.
        /// </summary>
        /// <param name="lineNum">The requested line number.</param>
        /// <param name="color">The requested color.</param>
        /// <param name="readBuff">The buffer to populate.</param>
        /// <param name="max_wcount">The maximum number of words to read.</param>
        /// <returns>The number of bytes read.</returns>
        public virtual int ReadLine(long lineNum, string color, ref byte[] readBuff, long max_wcount)
        {
            // Find the index by which to retrieve the data.

            foreach (string listColor in colorMap.Colors)
            {
                // Names match without regard to case. IndexOf then finds the first entry equal to
                // that name, so with duplicate names the first one wins.
                if (string.Equals(color, listColor, StringComparison.OrdinalIgnoreCase))
                {
                    return ReadLine(lineNum, colorMap.Colors.IndexOf(listColor), ref readBuff, max_wcount);
                        
                }
            }
            // An unknown color returns 0, the same as a row that read no bytes.
            return 0;
        }
        /// <summary>
        /// Returns a row in the image file extrapolated from its native
        /// format to the format used system wide.  Lines are processed
        /// by the colors in the image file.
        /// </summary>
        /// <param name="lineNum">The requested line number.</param>
        /// <param name="color">The index of the requested color.</param>
        /// <param name="readBuff">The buffer to populate.</param>
        /// <param name="max_wcount">The maximum number of words to read.</param>
        /// <returns>The number of bytes read.</returns>
        public virtual int ReadLine(long lineNum, int color, ref byte[] readBuff, long max_wcount)
        {
            long  wsize = 0;
            long  wcount = 0;
            long  ssize = 0;
            long  soffset = 0;
            long  loffset = 0;
            byte[] readBufTemp;
            int   rcount = 0;

            // Make sure we are designated for read access.
            if ((fileAccess == FileAccess.Read) ||
                (fileAccess == FileAccess.ReadWrite))
            {
                // Set up read counters here.

                if (lowResFlag)
                {
                    // In a low resolution file the stored rows are still OrigHDots wide, because
                    // hDots was multiplied by xScaleFactor when the header was parsed. Rounding up
                    // gives one byte per started group of 8 dots, so 100 dots take 13 bytes.
                    wcount = OrigHDots / 8;
                    if (OrigHDots % 8 != 0)
                    {
                        wcount++;
                    }
                }
                else
                {
                    wcount = hDots / 8;
                    if (hDots % 8 != 0)
                    {
                        wcount++;
                    }
                }

                wsize   = lineNum / yScaleFactor;
                ssize   = wcount * colorMap.NumberOfColors;
                // Stored rows interleave the colors. Each stored row holds wcount bytes for every
                // color in colorMap order, so a color's bytes start wcount * color into the row.
                // Example: OrigHDots 100 gives wcount 13, and with 4 colors ssize is 52. lineNum
                // 10 at yScaleFactor 4 maps to stored row 2, and color 1 then gives loffset 52 * 2
                // + 13 = 117.
                loffset = ssize * wsize + wcount * color;

                // Image data starts right after headerSize bytes. With a 1024 byte header, the
                // example above seeks to 1141.
                soffset = headerSize +  loffset;

                // The cap is applied after the offset is worked out, so a capped read still starts
                // at the row's first byte and only the tail of the row is dropped.
                if (wcount > max_wcount)
                {
                    wcount = max_wcount;
                }

                readBufTemp = new byte[wcount];

                // Seek the stream to the given offset.
                velvovoStream.Seek(soffset, SeekOrigin.Begin);

                // Read in the data.
                rcount = fileIn.Read(readBufTemp, 0, (int)wcount);
                // On a short read the data is not expanded and readBuff is left as it was. The
                // caller sees a count below the row width.
                if (rcount != wcount)
                {
                    return rcount;
                }
            
                // The expanders add bits into readBuff with += or set bytes to 0xFF, so the
                // caller's buffer must be zero-filled. It must also hold wcount * xScaleFactor
                // bytes to receive the whole row; a shorter buffer drops the tail without an
                // error.
                switch(xScaleFactor)
                {
                    case 2:
                        ByteExpanderx2(readBufTemp, readBuff);
                        break;
                    case 4:
                        ByteExpanderx4(readBufTemp, readBuff);
                        break;
                    case 8:
                        ByteExpanderx8(readBufTemp, readBuff);                        
                        break;
                    case 16:
                        ByteExpanderx16(readBufTemp, readBuff);                        
                        break;
                    case 32:
                        ByteExpanderx32(readBufTemp, readBuff);                        
                        break;
                    default:
                        // With no scaling the caller's buffer is replaced by the new array, so
                        // readBuff ends up exactly wcount bytes long.
                        readBuff = readBufTemp;
                        break;
                }
            }
            // The count is of bytes read from the file, not of expanded bytes placed in readBuff.
            return rcount;
        }

        /// <summary>
        /// Reads the image data straight from file.
        /// </summary>
        /// <param name="lineNum">The line number to read.</param>
        /// <param name="color">The color to read.</param>
        /// <param name="readBuff">The buffer to populat.</param>
        /// <param name="max_wcount">The maximum number of words to read.</param>
        public virtual void ReadNativeLine(int lineNum, int color, ref byte[] readBuff, long max_wcount)
        {
            long  wcount;
            long  wsize;
            long  ssize;
            long  soffset;
            long  loffset;

            // Make sure we are designated for read access.
            if ((fileAccess == FileAccess.Read) ||
                (fileAccess == FileAccess.ReadWrite))
            {
                // Set up read counters here.

                wcount = OrigHDots / 8;
                // Always uses the stored width. For files that are not low resolution, OrigHDots
                // equals hDots after parsing.
                if (OrigHDots % 8 != 0)
                {
                    wcount++;
                }

                // This still takes expanded line numbers, dividing by yScaleFactor like ReadLine,
                // but returns the row as stored, without expansion.
                wsize   = lineNum / yScaleFactor;
                ssize   = wcount * colorMap.NumberOfColors;
                loffset = ssize * wsize + wcount * color;

                soffset = headerSize + loffset;

                // Seek the stream to the given offset.
                velvovoStream.Seek(soffset, SeekOrigin.Begin);

                // ReadBytes returns fewer bytes near the end of the file, so readBuff's length
                // shows how much was read.
                if (wcount > max_wcount)
                {
                    wcount = max_wcount;
                }

                // Read in the data.
                readBuff = fileIn.ReadBytes((int)wcount);
            }
        }

        /// <summary>
        /// Writes the data in line buffers to an VELVOVO file.
        /// </summary>
        /// <param name="lineNum">The relative line number to write.</param>
        /// <param name="lineBufs">The data to write to file.</param>
        public virtual void WriteLine(int lineNum, List<byte[]> lineBufs)
        {
            if ((fileAccess == FileAccess.ReadWrite) ||
                (fileAccess == FileAccess.Write))
            {         
                // Always write to the end of the file.
                velvovoStream.Seek(0, System.IO.SeekOrigin.End);
                // A file shorter than headerSize is padded with zeros first, so the first line
                // lands right after the header area however short the header text is. headerSize
                // is only set when a header is parsed; until then it is 0 and nothing is padded.
                while (velvovoStream.Position < headerSize)
                {
                    velvovoStream.WriteByte(0);
                }

                // Make sure to write data in the appropriate order.
                foreach (byte[] data in lineBufs)
                {
                    // Every call appends, so lines must be written in order. The buffers must be
                    // one per color in colorMap order, each one stored row wide, to match the
                    // layout ReadLine expects.
                    fileOut.Write(data);
                }
                velvovoStream.Flush();
            }
        }
        
        /// <summary>
        /// Writes the data in line buffers to an VELVOVO file.  This function
        /// compresses the data before writing to file.
        /// </summary>
        /// <param name="lineNum">The line number to write.</param>
        /// <param name="lineBufs">The data to write to the file.</param>
        public virtual void WriteLineCompress(int lineNum, List<byte[]> lineBufs)
        {
            List<byte[]> newBufs;
            long wordSize, origWordSize;
            bool writeConverted = false;

            wordSize     = hDots / 8;
            origWordSize = OrigHDots / 8;

            if (OrigHDots % 8 != 0)
            {
                origWordSize++;
            }

            if (hDots % 8 != 0)
            {
                wordSize++;
            }

            if ((fileAccess == FileAccess.Write) || 
                (fileAccess == FileAccess.ReadWrite))
            {
                newBufs = new List<byte[]>();
                for (int i = 0; i < lineBufs.Count; i++)
                {
                    // Each compressed buffer is one stored row of origWordSize bytes, zero-filled
                    // because the compressors add bits with +=. An input buffer longer than
                    // origWordSize * xScaleFactor bytes makes a compressor index past the end and
                    // throw IndexOutOfRangeException. With OrigHDots 100 and scale 4, that limit
                    // is 52 bytes.
                    newBufs.Add(new byte[origWordSize]);
                }

                #region primary color
                // Only the horizontal reduction happens here. Each call appends one stored row,
                // and ReadLine maps yScaleFactor lines onto each stored row, so one call per
                // stored row keeps the two in step.
                switch (xScaleFactor)
                {
                    case 2:
                        writeConverted = true;
                        for (int i = 0; i < lineBufs.Count; i++)
                        {
                            ByteCompressorx2(lineBufs[i], newBufs[i]);
                        }
                        break;
                    case 4:
                        writeConverted = true;
                        for (int i = 0; i < lineBufs.Count; i++)
                        {
                            ByteCompressorx4(lineBufs[i], newBufs[i]);
                        }
                        break;
                    case 8:
                        writeConverted = true;
                        for (int i = 0; i < lineBufs.Count; i++)
                        {
                            ByteCompressorx8(lineBufs[i], newBufs[i]);
                        }
                        break;
                    case 16:
                        writeConverted = true; 
                        for (int i = 0; i < lineBufs.Count; i++)
                        {
                            ByteCompressorx16(lineBufs[i], newBufs[i]);
                        }
                        break;
                    case 32:
                        writeConverted = true; 
                        for (int i = 0; i < lineBufs.Count; i++)
                        {
                            ByteCompressorx32(lineBufs[i], newBufs[i]);
                        }
                        break;
                }
                #endregion

                // Always write to the end of the file.
                velvovoStream.Seek(0, System.IO.SeekOrigin.End);
                while (velvovoStream.Position < headerSize)
                {
                    velvovoStream.WriteByte(0);
                }

                // With a scale factor of 1, or any value not listed above, the buffers are written
                // unchanged.
                if (writeConverted)
                {
                    foreach (byte[] buffer in newBufs)
                    {
                        fileOut.Write(buffer);
                    }
                }
                else
                {
                    foreach (byte[] buffer in lineBufs)
                    {
                        fileOut.Write(buffer);
                    }
                }

                velvovoStream.Flush();
            }
        }

        /// <summary>
        /// Writes the data in line buffers to an VELVOVO file.  Writes directly
        /// to the next available line in the file.
        /// </summary>
        /// <param name="lineBuff">The data to write to the file.</param>
        public virtual void WriteNextLine(byte[] lineBuff)
        {
            if ((fileAccess == FileAccess.ReadWrite) ||
                (fileAccess == FileAccess.Write))
            {         
                // Always write to the end of the file.
                velvovoStream.Seek(0, System.IO.SeekOrigin.End);

                // Unlike WriteLine, no padding up to headerSize is added here.
                fileOut.Write(lineBuff);                
                fileOut.Flush();
            }
        }
        #endregion

        /// <summary>
        /// Extracts an ASCII string from the header given a string
        /// value to search for in the file.
        /// </summary>
        /// <param name="toSearch">The value to search for in the header.</param>
        /// <returns>The value of this field.</returns>
        protected virtual string ExtractString(string toSearch)
        {
            if (stringHeader != null)
            {
                string foundString = "";
                char[] delimiters = { '\a', '\b', '\t', '\n', '\v', '\r', '\x10' };
                int index, start, end;
            
                // Look for the requested string.
                index = stringHeader.IndexOf(toSearch);

                // Find out where the actual desired part of the string is located.
                if (index != -1)
                {
                    // The value starts after the first '=' that follows the match.
                    start = stringHeader.IndexOf('=', index);
                    start = start + 1;
                
                    // The value ends at the first control character in the list above; spaces are
                    // kept. If none follows, IndexOfAny returns -1 and Substring throws
                    // ArgumentOutOfRangeException.
                    end = stringHeader.IndexOfAny(delimiters, start);

                    foundString = stringHeader.Substring(start, end - start);               
                    return foundString;
                }
                else
                {
                    // Null means the key is absent, and the typed extractors turn that into -1.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Extracts an int value from the header given a string value
        /// to search for in the file.
        /// </summary>
        /// <param name="toSearch">The value to search for in the header.</param>
        /// <returns>The value of this field.</returns>
        protected virtual int ExtractInt(string toSearch)
        {
            // -1 doubles as the missing-key value, so a header that really stores -1 cannot be
            // told apart from an absent key.
            int toReturn = -1;
            string junk = ExtractString(toSearch);

            if (junk != null)
            {
                // Convert.ToInt32 throws FormatException for text that is not a whole number, so
                // an empty or decimal value fails rather than giving -1.
                toReturn = Convert.ToInt32(junk);
            }

            return toReturn;
        }

        /// <summary>
        /// Extracts a long value from the header given a string value
        /// to search for in the file.
        /// </summary>
        /// <param name="toSearch">The value to search for in the header.</param>
        /// <returns>The value of this field.</returns>
        protected virtual long ExtractLong(string toSearch)
        {
            long toReturn = -1;
            string junk = ExtractString(toSearch);

            if (junk != null)
            {
                toReturn = Convert.ToInt64(junk);
            }

            return toReturn;
        }

        /// <summary>
        /// Extracts a double value from the header given a string value
        /// to search for in the file.
        /// </summary>
        /// <param name="toSearch">The value to search for in the header.</param>
        /// <returns>The value of this field.</returns>
        protected virtual double ExtractDouble(string toSearch)
        {
            double toReturn = -1;
            string junk = ExtractString(toSearch);

            if (junk != null)
            {
                toReturn = Convert.ToDouble(junk);
            }

            return toReturn;
        }

        /// <summary>
        /// Extracts a float value from the header given a string value
        /// to search for in the file.
        /// </summary>
        /// <param name="toSearch">The value to search for in the header.</param>
        /// <returns>The value of this field.</returns>
        protected virtual float ExtractFloat(string toSearch)
        {
            float toReturn = -1;
            string junk = ExtractString(toSearch);

            if (junk != null)
            {
                // Convert.ToSingle parses with the current culture, the same culture
                // WriteHeaderToFile uses to format numbers. A header written under one decimal
                // separator may not parse under another.
                toReturn = Convert.ToSingle(junk);
            }

            return toReturn;
        }
        
        /// <summary>
        /// Expands the given buffer by a factor of two.
        /// </summary>
        /// <param name="input">The buffer to expand.</param>
        /// <param name="output">The expanded buffer.</param>
        protected virtual void ByteExpanderx2(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            for (int i = 0; i < input.Length; i++)
            {
                // Stops once output is full. Output needs input.Length * 2 bytes to receive every
                // bit.
                if (index >= output.Length)
                {
                    break;
                }

                // Each input bit becomes two adjacent output bits, most significant first, so one
                // input byte fills two output bytes; 0x81 expands to 0xC0, 0x03. Bits are added
                // with +=, so output must start zeroed, because a nonzero starting byte can carry
                // into other bits.
                if ((input[i] & (1 << 7)) != 0)
                {
                    output[index] += (1 << 6) | (1 << 7);
                }
                if ((input[i] & (1 << 6)) != 0)
                {
                    output[index] += (1 << 4) | (1 << 5);
                }
                if ((input[i] & (1 << 5)) != 0)
                {
                    output[index] += (1 << 2) | (1 << 3);
                }
                if ((input[i] & (1 << 4)) != 0)
                {
                    output[index] += (1 << 0) | (1 << 1);
                }

                if (index + 1 >= output.Length)
                {
                    break;
                }

                if ((input[i] & (1 << 3)) != 0)
                {
                    output[index + 1] += (1 << 6) | (1 << 7);
                }
                if ((input[i] & (1 << 2)) != 0)
                {
                    output[index + 1] += (1 << 4) | (1 << 5);
                }
                if ((input[i] & (1 << 1)) != 0)
                {
                    output[index + 1] += (1 << 2) | (1 << 3);
                }
                if ((input[i] & (1 << 0)) != 0)
                {
                    output[index + 1] += (1 << 0) | (1 << 1);
                }

                index = index + 2;
            }
        }

        /// <summary>
        /// Expands the given buffer by a factor of four.
        /// </summary>
        /// <param name="input">The buffer to expand.</param>
        /// <param name="output">The expanded buffer.</param>
        protected virtual void ByteExpanderx4(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            for (int i = 0; i < input.Length; i++)
            {
                if (index >= output.Length)
                {
                    break;
                }

                // Each input bit becomes four output bits, so one input byte fills four output
                // bytes; 0xC1 expands to 0xFF, 0x00, 0x00, 0x0F.
                if ((input[i] & (1 << 7)) != 0)
                {
                    output[index] += (1 << 4) | (1 << 5) | (1 << 6) | (1 << 7);
                }
                if ((input[i] & (1 << 6)) != 0)
                {
                    output[index] += (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3);
                }

                if (index + 1 >= output.Length)
                {
                    break;
                }

                if ((input[i] & (1 << 5)) != 0)
                {
                    output[index + 1] += (1 << 4) | (1 << 5) | (1 << 6) | (1 << 7);
                }
                if ((input[i] & (1 << 4)) != 0)
                {
                    output[index + 1] += (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3);
                }

                if (index + 2 >= output.Length)
                {
                    break;
                }

                if ((input[i] & (1 << 3)) != 0)
                {
                    output[index + 2] += (1 << 4) | (1 << 5) | (1 << 6) | (1 << 7);
                }
                if ((input[i] & (1 << 2)) != 0)
                {
                    output[index + 2] += (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3);
                }

                if (index + 3 >= output.Length)
                {
                    break;
                }

                if ((input[i] & (1 << 1)) != 0)
                {
                    output[index + 3] += (1 << 4) | (1 << 5) | (1 << 6) | (1 << 7);
                }
                if ((input[i] & (1 << 0)) != 0)
                {
                    output[index + 3] += (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3);
                }

                index = index + 4;
            }
        }

        /// <summary>
        /// Expands the given buffer by a factor of eight.
        /// </summary>
        /// <param name="input">The buffer to expand.</param>
        /// <param name="output">The expanded buffer.</param>
        protected virtual void ByteExpanderx8(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            for (int i = 0; i < input.Length; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (index + j >= output.Length)
                    {
                        break;
                    }

                    // Each input bit becomes a whole output byte, most significant bit first.
                    // Bytes for clear bits are left as they were, not cleared.
                    if ((input[i] & (1 << (7 - j))) != 0)
                    {
                        output[index + j] = 0xFF;
                    }
                }

                index = index + 8;
            }
        }

        /// <summary>
        /// Expands the given buffer by a factor of 16.
        /// </summary>
        /// <param name="input">The buffer to expand.</param>
        /// <param name="output">The expanded buffer.</param>
        protected virtual void ByteExpanderx16(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            for (int i = 0; i < input.Length; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (index + 2 * j >= output.Length)
                    {
                        break;
                    }

                    // Each input bit becomes two 0xFF bytes, so one input byte covers 16 output
                    // bytes.
                    if ((input[i] & (1 << (7 - j))) != 0)
                    {
                        output[index + 2 * j] = 0xFF;
                        if (index + 2 * j + 1 < output.Length)
                        {
                            output[index + 2 * j + 1] = 0xFF;
                        }
                    }
                }

                index = index + 16;
            }
        }

        /// <summary>
        /// Expands the given buffer by a factor of 32.
        /// </summary>
        /// <param name="input">The buffer to expand.</param>
        /// <param name="output">The expanded buffer.</param>
        protected virtual void ByteExpanderx32(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            for (int i = 0; i < input.Length; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (index + j >= output.Length)
                    {
                        break;
                    }

                    if ((input[i] & (1 << j)) != 0)
                    {
                        for (int k = 0; k < 4 && index + j + k < output.Length; k++)
                        {
                            output[index + j + k] = 0xFF;
                        }
                    }
                }

                index = index + 32;
            }
        }

        /// <summary>
        /// Compresses the data by a factor of two.
        /// </summary>
        /// <param name="input">The buffer to be compressed.</param>
        /// <param name="output">The compressed buffer.</param>
        protected virtual void ByteCompressorx2(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            // Output needs one byte per two input bytes, rounded up. An odd trailing byte fills
            // only the high four bits.
            for (int i = 0; i < input.Length; i = i + 2)
            {
                // Each pair of input bits becomes one output bit, set if either bit of the pair is
                // set, so two input bytes fold into one output byte. 0xC0, 0x03 gives 0x81,
                // undoing ByteExpanderx2, and 0x40, 0x00 also gives 0x80.
                if ((input[i] & ((1 << 7) | (1 << 6))) != 0)
                {
                    output[index] += 1 << 7;
                }
                if ((input[i] & ((1 << 5) | (1 << 4))) != 0)
                {
                    output[index] += 1 << 6;
                }
                if ((input[i] & ((1 << 3) | (1 << 2))) != 0)
                {
                    output[index] += 1 << 5;
                }
                if ((input[i] & ((1 << 1) | (1 << 0))) != 0)
                {
                    output[index] += 1 << 4;
                }

                if (i + 1 < input.Length)
                {
                    if ((input[i + 1] & ((1 << 7) | (1 << 6))) != 0)
                    {
                        output[index] += 1 << 3;
                    }
                    if ((input[i + 1] & ((1 << 5) | (1 << 4))) != 0)
                    {
                        output[index] += 1 << 2;
                    }
                    if ((input[i + 1] & ((1 << 3) | (1 << 2))) != 0)
                    {
                        output[index] += 1 << 1;
                    }
                    if ((input[i + 1] & ((1 << 1) | (1 << 0))) != 0)
                    {
                        output[index] += 1 << 0;
                    }
                }
                index = index + 1;
            }
        }

        /// <summary>
        /// Compresses the image data by a factor of four.
        /// </summary>
        /// <param name="input">The buffer to be compressed.</param>
        /// <param name="output">The compressed buffer.</param>
        protected virtual void ByteCompressorx4(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            for (int i = 0; i < input.Length; i = i + 4)
            {
                // Each group of four input bits becomes one output bit, so four input bytes fold
                // into one output byte; 0xF0, 0x00, 0x00, 0x0F gives 0x81.
                if ((input[i] & ((1 << 7) | (1 << 6) | (1 << 5) | (1 << 4))) != 0)
                {
                    output[index] += 1 << 7;
                }
                if ((input[i] & ((1 << 3) | (1 << 2) | (1 << 1) | (1 << 0))) != 0)
                {
                    output[index] += 1 << 6;
                }

                if (i + 1 < input.Length)
                {
                    if ((input[i + 1] & ((1 << 7) | (1 << 6) | (1 << 5) | (1 << 4))) != 0)
                    {
                        output[index] += 1 << 5;
                    }
                    if ((input[i + 1] & ((1 << 3) | (1 << 2) | (1 << 1) | (1 << 0))) != 0)
                    {
                        output[index] += 1 << 4;
                    }

                    if (i + 2 < input.Length)
                    {
                        if ((input[i + 2] & ((1 << 7) | (1 << 6) | (1 << 5) | (1 << 4))) != 0)
                        {
                            output[index] += 1 << 3;
                        }
                        if ((input[i + 2] & ((1 << 3) | (1 << 2) | (1 << 1) | (1 << 0))) != 0)
                        {
                            output[index] += 1 << 2;
                        }

                        if (i + 3 < input.Length)
                        {
                            if ((input[i + 3] & ((1 << 7) | (1 << 6) | (1 << 5) | (1 << 4))) != 0)
                            {
                                output[index] += 1 << 1;
                            }
                            if ((input[i + 3] & ((1 << 3) | (1 << 2) | (1 << 1) | (1 << 0))) != 0)
                            {
                                output[index] += 1 << 0;
                            }
                        }
                    }
                }
                index = index + 1;
            }
        }

        /// <summary>
        /// Compresses the image data by a factor of eight.
        /// </summary>
        /// <param name="input">The buffer to be compressed.</param>
        /// <param name="output">The compressed buffer.</param>
        protected virtual void ByteCompressorx8(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            for (int i = 0; i < input.Length; i = i + 8)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Any nonzero input byte sets its output bit, most significant first. A short
                    // final group fills only the high bits.
                    if ((i + j < input.Length) && ((input[i + j] & 0xFF) != 0))
                    {
                        output[index] += (byte)(1 << (7 - j));
                    }
                }
                index = index + 1;
            }
        }

        /// <summary>
        /// Compresses the image data by a factor of 16.
        /// </summary>
        /// <param name="input">The buffer to be compressed.</param>
        /// <param name="output">The compressed buffer.</param>
        protected virtual void ByteCompressorx16(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            for (int i = 0; i < input.Length; i = i + 16)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Each pair of bytes sets one bit if either byte is nonzero. A final pair
                    // missing its second byte is skipped.
                    if (i + 2 * j + 1 < input.Length)
                    {
                        if (((input[i + 2 * j] & 0xFF) != 0) ||
                            ((input[i + 2 * j + 1] & 0xFF) != 0))
                        {
                            output[index] += (byte)(1 << (7 - j));
                        }
                    }
                }
                index = index + 1;
            }
        }

        /// <summary>
        /// Compresses the image data by a factor of 32.
        /// </summary>
        /// <param name="input">The buffer to be compressed.</param>
        /// <param name="output">The compressed buffer.</param>
        protected virtual void ByteCompressorx32(byte[] input, byte[] output)
        {
            int index = 0;
            if (input == null)
            {
                throw new ArgumentNullException("input", "The input array cannot be null.");
            }
            else if (output == null)
            {
                throw new ArgumentNullException("output", "The output array cannot be null.");
            }
            for (int i = 0; i < input.Length; i = i + 32)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (i + j + 3 < input.Length)
                    {
                        if (((input[i + j] & 0xFF) != 0) ||
                            ((input[i + j + 1] & 0xFF) != 0) ||
                            ((input[i + j + 2] & 0xFF) != 0) ||
                            ((input[i + j + 3] & 0xFF) != 0))
                        {
                            output[index] += (byte)(1 << (7 - j));
                        }
                    }
                }
                index = index + 1;
            }
        }

        /// <summary>
        /// A string description of the file.
        /// </summary>
        /// <returns>A description of the file.</returns>
        public override string ToString()
        {
            StringBuilder toReturn = new StringBuilder();

            toReturn.Append("Name: ");
            toReturn.Append(imageName);
            toReturn.AppendLine();

            toReturn.Append("Version: ");
            toReturn.Append(version);
            toReturn.AppendLine();

            toReturn.Append("DPI: ");
            toReturn.Append(DPI);
            toReturn.AppendLine();

            // The hDots and vDots lines show the stored, unscaled values. The DPI line shows the
            // value after parsing, which is 180 for most low resolution files.
            toReturn.Append("hDots: ");
            toReturn.Append(origHDots);
            toReturn.AppendLine();

            toReturn.Append("vDots: ");
            toReturn.Append(origVDots);
            toReturn.AppendLine();

            toReturn.Append("hInches: ");
            toReturn.Append(hInches);
            toReturn.AppendLine();

            toReturn.Append("vInches: ");
            toReturn.Append(vInches);

            return toReturn.ToString();
        }
    }
}

/*! @} End of VELVOVOFiles group */

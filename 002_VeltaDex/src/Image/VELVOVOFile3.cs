/*
 * Reads and writes a raster image file made of a fixed 24576-byte XML header block at startOffset,
 * an optional preview block, and then the line data. Open parses the header: if the stream starts
 * with an XML element, values are pulled out by XPath with defaults. Otherwise, or when parsing
 * throws at offset zero, the base class parses the older layout. Line data is either uncompressed,
 * one hBytesPerLine slice per colour in colour-map order, or PackBits-compressed, with a table of
 * vDots 8-byte line end positions ahead of the lines. Every line and byte method derives positions
 * from headerSize, previewBlockSize and hBytesPerLine, so the header must be read or written
 * first.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using VeltaDex.Global;

namespace VeltaDex.Image
{
    public class VELVOVOFile3 : VELVOVOFile2, IDisposable
    {
        #region Fields

        /// <summary>
        /// Reader settings shared with ExtractColorMap, which needs IgnoreWhitespace so whitespace
        /// between colour elements does not end its loop; set by ReadHeaderFromFile and
        /// CopyHeaderAndPreviewThenOpen.
        /// </summary>
        protected XmlReaderSettings headerReaderSettings;
        protected XmlWriter headerWriter;
        protected XmlWriterSettings headerWriterSettings;
        protected int printModePasses;
        /// <summary>
        /// Computed as 8 / bpp, so 1 bit gives 8 pixels per byte, 2 bits give 4 and 4 bits give 2.
        /// </summary>
        protected int pixelsPerByte;
        /// <summary>
        /// Bytes in one colour's slice of one line, rounded up; for example hDots 1001 at 1 bit per
        /// pixel gives (1001 + 7) / 8 = 126.
        /// </summary>
        protected long hBytesPerLine;
        /// <summary>
        /// Stream position of the header; every header, table and line position adds it, so the
        /// image can sit inside a larger file.
        /// </summary>
        protected long startOffset;
        /// <summary>
        /// Stream position just past the last compressed line written; zero means no compressed
        /// line has been written yet.
        /// </summary>
        protected long prevWritePosition;
        protected double hDpi;
        protected double vDpi;
        protected double hCopyGap;
        protected double vCopyGap;
        protected double xOffset;
        protected double yOffset;
        protected double mediaWidth;
        protected double mediaHeight;
        protected double mediaThickness;
        protected double printModeHDpi;
        protected double printModeVDpi;
        protected int printModeInterleave = 1;
        protected PrintDirection printModeDirection;
        protected string extrasXml;
        protected string headerText;
        protected CompressionType compression;
        protected bool testPrint;
        /// <summary>
        /// A header value of 3 is stored as 4 by ExtractHeaderInfo.
        /// </summary>
        protected int bpp = 1;
        protected int hCopies = 1;
        protected int vCopies = 1;
        protected long currentLineNumber = -1L;

        #endregion

        #region Constructors

        /// <summary>
        /// Chains with a start offset of zero, then sets the header size and preview position
        /// again.
        /// </summary>
        public VELVOVOFile3(string path, FileMode mode, FileAccess access)
            : this(path, mode, access, 0L)
        {
            headerSize = 24576L;
            previewBlockSize = 0L;
            previewOffset = startOffset + 24576L;
        }

        /// <summary>
        /// The header takes a fixed 24576-byte block at fileStartOffset. With previewBlockSize at
        /// zero, the preview and line data start right after it until a header's previewsize is
        /// read.
        /// </summary>
        public VELVOVOFile3(string path, FileMode mode, FileAccess access, long fileStartOffset)
            : base(path, mode, access)
        {
            startOffset = fileStartOffset;
            previewBlockSize = 0L;
            previewOffset = startOffset + 24576L;
            headerSize = 24576L;
        }

        public VELVOVOFile3(string path, FileMode mode, FileAccess access, ColorMap map)
            : this(path, mode, access, map, 0L)
        {
            headerSize = 24576L;
            previewBlockSize = 0L;
            previewOffset = startOffset + 24576L;
        }

        /// <summary>
        /// Same layout setup as the offset constructor, but the colour map is passed to the base
        /// class.
        /// </summary>
        public VELVOVOFile3(string path, FileMode mode, FileAccess access, ColorMap map, long fileStartOffset)
            : base(path, mode, access, map)
        {
            startOffset = fileStartOffset;
            headerSize = 24576L;
            previewBlockSize = 0L;
            previewOffset = startOffset + 24576L;
        }

        #endregion

        #region Header handling

        /// <summary>
        /// Parses the header at startOffset, then derives the line length in bytes and the total
        /// image size. On a PackBits file above version 7, the size is read from the compressed
        /// line table instead. Returns false when the XML path fails at a non-zero offset, or when
        /// the base parser reports failure.
        /// </summary>
        protected override bool ReadHeaderFromFile()
        {
            XmlReader reader;
            XmlReader subtreeReader;
            bool result = true;

            velvovoStream.Seek(startOffset, SeekOrigin.Begin);
            headerReaderSettings = new XmlReaderSettings();
            // Fragment conformance lets the reader start straight on the header element. With
            // character checks off, out-of-range characters in the bytes do not raise errors.
            headerReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;
            headerReaderSettings.IgnoreWhitespace = true;
            headerReaderSettings.IgnoreComments = true;
            headerReaderSettings.CheckCharacters = false;
            reader = XmlReader.Create(velvovoStream, headerReaderSettings);
            try
            {
                try
                {
                    // Skips leading whitespace and comments, so the first element decides whether
                    // this is an XML header.
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        headerSize = 24576L;
                        previewBlockSize = 0L;
                        // The preview starts right after the fixed header block. previewBlockSize
                        // is reset here and then set from previewsize by ExtractHeaderInfo, which
                        // defaults it to 524288.
                        previewOffset = startOffset + headerSize;
                        subtreeReader = reader.ReadSubtree();
                        subtreeReader.MoveToContent();
                        // Only the first element's markup is taken, so reading stops at its end
                        // tag and never reaches the padding or the line data.
                        headerText = subtreeReader.ReadOuterXml();
                        stringHeader = headerText;
                        ExtractHeaderInfo();
                        ReadImagePreview();
                    }
                    else
                    {
                        // The stream does not start with an element, so the older header layout is
                        // parsed by the base class.
                        result = base.ReadHeaderFromFile();
                    }
                    // Applies to both branches above; for example bpp 4 gives 2 pixels per byte,
                    // so hDots 101 gives (101 + 1) / 2 = 51 bytes.
                    pixelsPerByte = (int)(8d / bpp);
                    hBytesPerLine = (hDots + pixelsPerByte - 1L) / pixelsPerByte;
                }
                catch
                {
                    // Not an XML header: fall back to the older file format.
                    if (startOffset == 0L)
                    {
                        result = base.ReadHeaderFromFile();
                        // The older layout measures the width from origHDots and scales the byte
                        // count by xScaleFactor; for example origHDots 100 at 1 bit gives 13
                        // bytes, which becomes 26 with a factor of 2.
                        pixelsPerByte = 8 / bpp;
                        hBytesPerLine = (origHDots + pixelsPerByte - 1L) / pixelsPerByte;
                        hBytesPerLine *= xScaleFactor;
                    }
                    else
                    {
                        // At a non-zero offset there is no fallback to the older layout.
                        result = false;
                    }
                }
            }
            finally
            {
                // XmlReaderSettings leaves CloseInput false by default, so closing the reader
                // leaves velvovoStream open for line access.
                reader.Close();
            }
            // Measured from startOffset; for example 126 bytes per line, 1000 lines, 4 colours and
            // no preview give 24576 + 126 * 1000 * 4 = 528576.
            imageSizeBytes = (ulong)(headerSize + previewBlockSize) + (ulong)(hBytesPerLine * vDots) * (ulong)colorMap.NumberOfColors;
            if (version > 7d && compression == CompressionType.PACKBITS)
            {
                // A compressed layer ends where its last line ends: the last entry of its line-end table.
                byte[] lastLineEnd = new byte[8];
                // Table entry i sits i * 8 bytes after the preview, so entry vDots - 1 holds the
                // absolute end of the last line. Subtracting startOffset makes the size relative,
                // like the uncompressed value.
                velvovoStream.Seek(startOffset + headerSize + previewBlockSize + (vDots - 1L) * 8L, SeekOrigin.Begin);
                velvovoStream.Read(lastLineEnd, 0, 8);
                imageSizeBytes = (ulong)(BitConverter.ToInt64(lastLineEnd, 0) - startOffset);
            }
            return result;
        }

        /// <summary>
        /// Makes this file a new image with another file's header and preview. It opens the stream,
        /// parses the other file's header text into this object's fields, and computes the layout.
        /// It then writes the header back out from those fields and, when the source has a preview,
        /// writes that too.
        /// </summary>
        public void CopyHeaderAndPreviewThenOpen(VELVOVOFile3 toCopy)
        {
            velvovoStream = new FileStream(filePath, fileMode, fileAccess, FileShare.ReadWrite);
            if (fileAccess == FileAccess.Read || fileAccess == FileAccess.ReadWrite)
            {
                fileIn = new BinaryReader(velvovoStream);
            }
            if (fileAccess == FileAccess.Write || fileAccess == FileAccess.ReadWrite)
            {
                fileOut = new BinaryWriter(velvovoStream);
            }
            // ExtractColorMap reads with these settings, so they must exist before
            // ExtractHeaderInfo runs.
            headerReaderSettings = new XmlReaderSettings();
            headerReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;
            headerReaderSettings.IgnoreWhitespace = true;
            headerReaderSettings.IgnoreComments = true;
            headerReaderSettings.CheckCharacters = false;
            stringHeader = toCopy.Header;
            headerText = toCopy.Header;
            // WriteHeaderToFile serializes fields, not headerText, so the text has to be parsed
            // into fields first.
            ExtractHeaderInfo();
            pixelsPerByte = (int)(8d / bpp);
            hBytesPerLine = (hDots + pixelsPerByte - 1L) / pixelsPerByte;
            imageSizeBytes = (ulong)(headerSize + previewBlockSize) + (ulong)(hBytesPerLine * vDots) * (ulong)colorMap.NumberOfColors;
            WriteHeaderToFile();
            if (toCopy.Preview != null)
            {
                imagePreview = toCopy.Preview;
                WriteImagePreview();
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets other handles read and write the same file while it is open.
        /// The binary reader and writer are created only for the matching access, and the line
        /// methods check fileAccess before using them.
        /// </summary>
        public override bool Open()
        {
            velvovoStream = new FileStream(filePath, fileMode, fileAccess, FileShare.ReadWrite);
            if (fileAccess == FileAccess.Read || fileAccess == FileAccess.ReadWrite)
            {
                fileIn = new BinaryReader(velvovoStream);
            }
            if (fileAccess == FileAccess.Write || fileAccess == FileAccess.ReadWrite)
            {
                fileOut = new BinaryWriter(velvovoStream);
            }
            // Parsing here sets hBytesPerLine, previewBlockSize and imageSizeBytes, which the line
            // methods depend on.
            return ReadHeaderFromFile();
        }

        /// <summary>
        /// Opens the stream without parsing, so the fields keep their constructor values.
        /// hBytesPerLine is only computed by the header read, copy or write paths, so one of them
        /// has to run before any line access.
        /// </summary>
        public bool OpenNoRead()
        {
            velvovoStream = new FileStream(filePath, fileMode, fileAccess, FileShare.ReadWrite);
            if (fileAccess == FileAccess.Read || fileAccess == FileAccess.ReadWrite)
            {
                fileIn = new BinaryReader(velvovoStream);
            }
            if (fileAccess == FileAccess.Write || fileAccess == FileAccess.ReadWrite)
            {
                fileOut = new BinaryWriter(velvovoStream);
            }
            return true;
        }

        /// <summary>
        /// A DTD in the text raises an XmlException, and with no resolver no external reference is
        /// fetched.
        /// </summary>
        private static XmlReader CreateSafeReader(string xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return XmlReader.Create(new StringReader(xml), settings);
        }

        /// <summary>
        /// Fills the fields from headerText, using a default for each element that is missing or
        /// cannot be converted. The colormap element is required. A missing colormap, an unknown
        /// compression name or any other exception falls through to the base class parse. Fields
        /// already set before the failure keep their values.
        /// </summary>
        protected override void ExtractHeaderInfo()
        {
            try
            {
                XPathDocument document = new XPathDocument(CreateSafeReader(headerText));
                XPathNavigator navigator = document.CreateNavigator();
                this.SetVariableFromHeader<string>(ref imageName, "", navigator.SelectSingleNode("//imagename"));
                // A header without a version element is treated as version 8.
                this.SetVariableFromHeader<double>(ref version, 8d, navigator.SelectSingleNode("//version"));
                string colorMapXml, copiesXml, printModeXml, mediaXml;
                string compressionText = string.Empty;
                this.SetVariableFromHeader<string>(ref compressionText, "NONE", navigator.SelectSingleNode("//compression"));
                // Case-insensitive; a name with no matching CompressionType value throws and sends
                // the whole parse to the fallback below.
                compression = (CompressionType)Enum.Parse(typeof(CompressionType), compressionText, true);
                this.SetVariableFromHeader<long>(ref hDots, 0L, navigator.SelectSingleNode("//hdots"));
                this.SetVariableFromHeader<long>(ref vDots, 0L, navigator.SelectSingleNode("//vdots"));
                this.SetVariableFromHeader<double>(ref hDpi, 0d, navigator.SelectSingleNode("//hdpi"));
                this.SetVariableFromHeader<double>(ref vDpi, 0d, navigator.SelectSingleNode("//vdpi"));
                this.SetVariableFromHeader<double>(ref xOffset, 0d, navigator.SelectSingleNode("//xoffset"));
                this.SetVariableFromHeader<double>(ref yOffset, 0d, navigator.SelectSingleNode("//yoffset"));
                this.SetVariableFromHeader<int>(ref bpp, 1, navigator.SelectSingleNode("//bitsperpixel"));
                this.SetVariableFromHeader<bool>(ref testPrint, false, navigator.SelectSingleNode("//testprint"));
                if (bpp == 3)
                {
                    // (int)(8d / 3) is already 2, so pixelsPerByte does not change. BitsPerPixel
                    // and any rewritten header report 4.
                    bpp = 4;
                }
                // A header without previewsize reserves a 524288-byte preview block between the
                // header and the line data.
                this.SetVariableFromHeader<long>(ref previewBlockSize, 524288L, navigator.SelectSingleNode("//previewsize"));
                colorMapXml = GetHeaderSubtree(navigator.SelectSingleNode("//colormap"));
                if (colorMapXml.Length > 0)
                {
                    ExtractColorMap(colorMapXml);
                }
                else
                {
                    // Thrown inside the try, so a missing colormap ends in the base class parse
                    // rather than leaving the caller.
                    throw new XmlException("No colormap was specified.");
                }
                copiesXml = GetHeaderSubtree(navigator.SelectSingleNode("//copies"));
                if (copiesXml.Length > 0)
                {
                    ExtractCopies(copiesXml);
                }
                printModeXml = GetHeaderSubtree(navigator.SelectSingleNode("//printmode"));
                if (printModeXml.Length > 0)
                {
                    ExtractPrintMode(printModeXml);
                }
                // Kept as raw markup and not parsed; empty when the element is absent.
                extrasXml = GetHeaderSubtree(navigator.SelectSingleNode("//extras"));
                mediaXml = GetHeaderSubtree(navigator.SelectSingleNode("//media"));
                if (mediaXml.Length > 0)
                {
                    ExtractMediaData(mediaXml);
                }
            }
            catch
            {
                // The older layout carries one horizontal resolution read by the base class; the
                // vertical one comes from the static VDPI.
                base.ExtractHeaderInfo();
                hDpi = DotsPerInch;
                vDpi = VELVOVOFile.VDPI;
            }
        }

        /// <summary>
        /// Converts the node's text to T. When the node is null, calling ValueAs throws, and that
        /// failure and any conversion failure are caught. In those cases the default is stored and
        /// false is returned; for example &lt;hdots&gt;abc&lt;/hdots&gt; leaves hDots at 0.
        /// </summary>
        protected bool SetVariableFromHeader<T>(ref T variable, T defaultValue, XPathNavigator xPathExpression)
        {
            try
            {
                variable = (T)xPathExpression.ValueAs(typeof(T));
                return true;
            }
            catch
            {
                variable = defaultValue;
                return false;
            }
        }

        /// <summary>
        /// Returns the element's markup including its own tags, or an empty string when the element
        /// was not found; callers test the length.
        /// </summary>
        protected string GetHeaderSubtree(XPathNavigator xPathExpression)
        {
            if (xPathExpression != null)
            {
                return xPathExpression.OuterXml;
            }
            return "";
        }

        /// <summary>
        /// Read moves from the colormap element to its first child. Each ReadElementContentAsString
        /// consumes one child and moves to the next node, so the loop ends at the closing tag.
        /// Colour order matters: the index in Colors is the colour argument of the line and byte
        /// methods. For example Cyan then Black gives ["cyan", "black"], so colour 1 is black.
        /// </summary>
        protected virtual void ExtractColorMap(string colorMapXml)
        {
            XmlReader reader = XmlReader.Create(new StringReader(colorMapXml), headerReaderSettings);
            reader.MoveToContent();
            reader.Read();
            colorMap = new ColorMap();
            while (reader.NodeType == XmlNodeType.Element)
            {
                colorMap.Colors.Add(reader.ReadElementContentAsString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Defaults are 1 pass, 180 by 180 dpi and an interleave of 1. Any direction text other
        /// than "bidirectional", in any case, gives Unidirectional.
        /// </summary>
        protected virtual void ExtractPrintMode(string printModeXml)
        {
            XPathDocument document = new XPathDocument(CreateSafeReader(printModeXml));
            XPathNavigator navigator = document.CreateNavigator();
            string direction = "";
            this.SetVariableFromHeader<int>(ref printModePasses, 1, navigator.SelectSingleNode("//passes"));
            this.SetVariableFromHeader<double>(ref printModeHDpi, 180d, navigator.SelectSingleNode("//hdpi"));
            this.SetVariableFromHeader<double>(ref printModeVDpi, 180d, navigator.SelectSingleNode("//vdpi"));
            this.SetVariableFromHeader<string>(ref direction, "unidirectional", navigator.SelectSingleNode("//direction"));
            this.SetVariableFromHeader<int>(ref printModeInterleave, 1, navigator.SelectSingleNode("//interleave"));
            if (direction.ToLowerInvariant() == "bidirectional")
            {
                printModeDirection = PrintDirection.Bidirectional;
                return;
            }
            printModeDirection = PrintDirection.Unidirectional;
        }

        /// <summary>
        /// Missing values become -1. When the media element is absent, this method is not called
        /// and the fields stay at 0.
        /// </summary>
        protected virtual void ExtractMediaData(string mediaXml)
        {
            XPathDocument document = new XPathDocument(CreateSafeReader(mediaXml));
            XPathNavigator navigator = document.CreateNavigator();
            this.SetVariableFromHeader<double>(ref mediaWidth, -1d, navigator.SelectSingleNode("//mediawidth"));
            this.SetVariableFromHeader<double>(ref mediaHeight, -1d, navigator.SelectSingleNode("//mediaheight"));
            this.SetVariableFromHeader<double>(ref mediaThickness, -1d, navigator.SelectSingleNode("//mediathickness"));
        }

        /// <summary>
        /// Missing values give one copy in each direction with no gap.
        /// </summary>
        protected virtual void ExtractCopies(string copiesXml)
        {
            XPathDocument document = new XPathDocument(CreateSafeReader(copiesXml));
            XPathNavigator navigator = document.CreateNavigator();
            this.SetVariableFromHeader<int>(ref hCopies, 1, navigator.SelectSingleNode("//hcopies"));
            this.SetVariableFromHeader<int>(ref vCopies, 1, navigator.SelectSingleNode("//vcopies"));
            this.SetVariableFromHeader<double>(ref hCopyGap, 0d, navigator.SelectSingleNode("//hcopygap"));
            this.SetVariableFromHeader<double>(ref vCopyGap, 0d, navigator.SelectSingleNode("//vcopygap"));
        }

        /// <summary>
        /// Writes the fields as XML into the header block. Versions below 7 use the base layout. It
        /// recomputes pixelsPerByte, hBytesPerLine and imageSizeBytes first, so changes made
        /// through the setters reach the layout only here.
        /// </summary>
        public override bool WriteHeaderToFile()
        {
            if (version < 7d)
            {
                return base.WriteHeaderToFile();
            }
            pixelsPerByte = (int)(8d / bpp);
            hBytesPerLine = (hDots + pixelsPerByte - 1L) / pixelsPerByte;
            imageSizeBytes = (ulong)(headerSize + previewBlockSize) + (ulong)(hBytesPerLine * vDots) * (ulong)colorMap.NumberOfColors;
            // Clear the whole header block before writing it.
            velvovoStream.Seek(startOffset, SeekOrigin.Begin);
            // Zero-fills the whole block, so bytes left by a longer earlier header do not remain
            // after the new end tag.
            for (int index = 0; index < headerSize; index++)
            {
                velvovoStream.WriteByte(0);
            }
            velvovoStream.Seek(startOffset, SeekOrigin.Begin);
            headerWriterSettings = new XmlWriterSettings();
            headerWriterSettings.ConformanceLevel = ConformanceLevel.Auto;
            headerWriterSettings.Indent = true;
            // Without a declaration the block starts with the header element, which is what
            // ReadHeaderFromFile looks for.
            headerWriterSettings.OmitXmlDeclaration = true;
            headerWriterSettings.Encoding = Encoding.ASCII;
            headerWriter = XmlWriter.Create(velvovoStream, headerWriterSettings);
            headerWriter.WriteStartElement("header");
            if (imageName != null && imageName != "")
            {
                headerWriter.WriteElementString("imagename", imageName);
            }
            headerWriter.WriteElementString("version", version.ToString());
            // A version-7 file gets no compression element, and reading it back defaults to NONE,
            // matching the uncompressed paths used for version 7.
            if (version > 7d)
            {
                headerWriter.WriteElementString("compression", compression.ToString());
            }
            headerWriter.WriteElementString("hdots", hDots.ToString());
            headerWriter.WriteElementString("vdots", vDots.ToString());
            // XmlConvert writes culture-invariant numbers that ValueAs can parse back.
            headerWriter.WriteElementString("hdpi", XmlConvert.ToString(hDpi));
            headerWriter.WriteElementString("vdpi", XmlConvert.ToString(vDpi));
            headerWriter.WriteElementString("xoffset", XmlConvert.ToString(xOffset));
            headerWriter.WriteElementString("yoffset", XmlConvert.ToString(yOffset));
            headerWriter.WriteStartElement("copies");
            headerWriter.WriteElementString("hcopies", hCopies.ToString());
            headerWriter.WriteElementString("vcopies", vCopies.ToString());
            headerWriter.WriteElementString("hcopygap", XmlConvert.ToString(hCopyGap));
            headerWriter.WriteElementString("vcopygap", XmlConvert.ToString(vCopyGap));
            headerWriter.WriteEndElement();
            headerWriter.WriteElementString("bitsperpixel", bpp.ToString());
            headerWriter.WriteStartElement("colormap");
            foreach (string color in colorMap.Colors)
            {
                headerWriter.WriteElementString("color", color);
            }
            headerWriter.WriteEndElement();
            headerWriter.WriteStartElement("printmode");
            headerWriter.WriteElementString("passes", printModePasses.ToString());
            headerWriter.WriteElementString("hdpi", XmlConvert.ToString(printModeHDpi));
            headerWriter.WriteElementString("vdpi", XmlConvert.ToString(printModeVDpi));
            if (printModeDirection == PrintDirection.Unidirectional)
            {
                headerWriter.WriteElementString("direction", "unidirectional");
            }
            else
            {
                headerWriter.WriteElementString("direction", "bidirectional");
            }
            headerWriter.WriteElementString("interleave", printModeInterleave.ToString());
            headerWriter.WriteEndElement();
            headerWriter.WriteStartElement("media");
            headerWriter.WriteElementString("mediawidth", XmlConvert.ToString(mediaWidth));
            headerWriter.WriteElementString("mediaheight", XmlConvert.ToString(mediaHeight));
            headerWriter.WriteElementString("mediathickness", XmlConvert.ToString(mediaThickness));
            headerWriter.WriteEndElement();
            headerWriter.WriteElementString("testprint", XmlConvert.ToString(testPrint));
            headerWriter.WriteElementString("previewsize", previewBlockSize.ToString());
            headerWriter.WriteEndElement();
            // The writer buffers output, so it is flushed into the stream before the stream itself
            // is flushed.
            headerWriter.Flush();
            velvovoStream.Flush();
            return true;
        }

        #endregion

        #region Line and byte access

        /// <summary>
        /// Returns how many bytes of one colour's slice of line lineNum were read. Uncompressed
        /// files replace readBuff with a new hBytesPerLine array. Compressed files decode the whole
        /// line and copy the slice into the caller's readBuff, which must already hold
        /// min(hBytesPerLine, max_wcount) bytes. Without read access it returns 0.
        /// </summary>
        public override int ReadLine(long lineNum, int color, ref byte[] readBuff, long max_wcount)
        {
            long lineOffset = 0L;
            long offset = 0L;
            long lineStart = 0L;
            long remaining;
            long lineEnd = 0L;
            byte[] buffer;
            int bytesRead = 0;

            if (version < 7d)
            {
                return base.ReadLine(lineNum, color, ref readBuff, max_wcount);
            }
            byte[] decoded;
            long position;
            if (version == 7d || compression == CompressionType.NONE)
            {
                try
                {
                    if (fileAccess == FileAccess.Read || fileAccess == FileAccess.ReadWrite)
                    {
                        lineStart = hBytesPerLine * colorMap.NumberOfColors;
                        lineOffset = lineStart * lineNum + hBytesPerLine * color;
                        offset = startOffset + headerSize + previewBlockSize + lineOffset;
                        buffer = new byte[hBytesPerLine];
                        // Returns 0 for lines past the image size computed from the header.
                        if (offset >= startOffset + (long)imageSizeBytes)
                        {
                            return 0;
                        }
                        velvovoStream.Seek(offset, SeekOrigin.Begin);
                        if (hBytesPerLine > max_wcount)
                        {
                            remaining = max_wcount;
                        }
                        else
                        {
                            remaining = hBytesPerLine;
                        }
                        // Read takes an int count, so larger requests are split into int-sized
                        // chunks.
                        while (remaining >= int.MaxValue)
                        {
                            bytesRead += fileIn.Read(buffer, bytesRead, int.MaxValue);
                            remaining -= int.MaxValue;
                        }
                        if (remaining > 0L)
                        {
                            bytesRead += fileIn.Read(buffer, bytesRead, (int)remaining);
                        }
                        readBuff = buffer;
                    }
                }
                catch (Exception ex)
                {
                    // An error is shown asynchronously on the first open form's thread, and the
                    // method returns the bytes read so far.
                    Application.OpenForms[0].BeginInvoke(new MethodInvoker(() =>
                    {
                        MessageBox.Show(string.Format("lineNum={0},offset={1},ex={2}\r\n", lineNum, offset, ex.Message) + ex.StackTrace);
                    }));
                }
            }
            else if (fileAccess == FileAccess.Read || fileAccess == FileAccess.ReadWrite)
            {
                // Compressed lines: a table of line end positions follows the preview block.
                if (lineNum == 0L)
                {
                    lineStart = startOffset + headerSize + previewBlockSize + vDots * 8L;
                }
                else
                {
                    offset = startOffset + headerSize + previewBlockSize + (lineNum - 1L) * 8L;
                    velvovoStream.Seek(offset, SeekOrigin.Begin);
                    buffer = new byte[8];
                    fileIn.Read(buffer, 0, 8);
                    lineStart = BitConverter.ToInt64(buffer, 0);
                }
                offset = startOffset + headerSize + previewBlockSize + lineNum * 8L;
                buffer = new byte[8];
                velvovoStream.Seek(offset, SeekOrigin.Begin);
                fileIn.Read(buffer, 0, 8);
                lineEnd = BitConverter.ToInt64(buffer, 0);
                // Returns 0 for a line whose table entries are out of order, reach past the end of
                // the stream or span more than an int can hold.
                if (lineStart < 0L || lineEnd < lineStart || lineEnd > velvovoStream.Length || lineEnd - lineStart > int.MaxValue)
                {
                    return 0;
                }
                bytesRead = Convert.ToInt32(lineEnd - lineStart);
                velvovoStream.Seek(lineStart, SeekOrigin.Begin);
                buffer = new byte[bytesRead];
                bytesRead = fileIn.Read(buffer, 0, bytesRead);
                // A compressed line holds every colour's slice back to back, so the whole line is
                // decoded before one slice is copied out.
                decoded = new byte[hBytesPerLine * colorMap.NumberOfColors];
                if (compression == CompressionType.PACKBITS)
                {
                    PackbitsCompression.Decode(decoded, 0, decoded.Length, buffer, bytesRead);
                }
                lineOffset = hBytesPerLine * color;
                bytesRead = 0;
                for (position = lineOffset; position < lineOffset + hBytesPerLine && position - lineOffset < max_wcount; position++)
                {
                    readBuff[position - lineOffset] = decoded[position];
                    bytesRead++;
                }
            }
            return bytesRead;
        }

        public void WriteLine(long lineNum, ImageLine line)
        {
            long position = 0L;
            long padding;
            long tableOffset = 0L;
            currentLineNumber = lineNum;
            ColorLine colorLine;
            byte[] rawData, encoded;
            int copyOffset, encodedLength;

            if (version == 7d || compression == CompressionType.NONE)
            {
                if (fileAccess == FileAccess.ReadWrite || fileAccess == FileAccess.Write)
                {
                    position = startOffset + headerSize + previewBlockSize + lineNum * (hBytesPerLine * colorMap.NumberOfColors);
                    if (position > fileOut.BaseStream.Length)
                    {
                        padding = position - fileOut.BaseStream.Length;
                        velvovoStream.Seek(0L, SeekOrigin.End);
                        fileOut.Write(new byte[padding]);
                    }
                    velvovoStream.Seek(position, SeekOrigin.Begin);
                    foreach (string color in colorMap.Colors)
                    {
                        colorLine = line.GetColorLine(color);
                        // Each colour's data should be hBytesPerLine bytes long, or the following
                        // slots stop matching the positions the read methods compute.
                        fileOut.Write(colorLine.LineData);
                    }
                    velvovoStream.Flush();
                    return;
                }
            }
            else if (fileAccess == FileAccess.ReadWrite || fileAccess == FileAccess.Write)
            {
                rawData = new byte[line.LineLength * colorMap.NumberOfColors];
                // PackBits output can grow by one header byte per 128 literal bytes; for example
                // 1000 raw bytes get a 1000 + 7 + 1 = 1008-byte buffer.
                encoded = new byte[rawData.Length + rawData.Length / 128 + 1];
                copyOffset = 0;
                foreach (string color in colorMap.Colors)
                {
                    line.GetColorLine(color).LineData.CopyTo(rawData, copyOffset);
                    copyOffset += line.GetColorLine(color).LineData.Length;
                }
                encodedLength = PackbitsCompression.Encode(encoded, 0, rawData, line.LineLength * colorMap.NumberOfColors);
                if (prevWritePosition == 0L)
                {
                    // The first compressed line starts just past the line table.
                    prevWritePosition = startOffset + headerSize + previewBlockSize + vDots * 8L;
                }
                if (prevWritePosition + encodedLength > fileOut.BaseStream.Length)
                {
                    padding = prevWritePosition + encodedLength - fileOut.BaseStream.Length;
                    velvovoStream.Seek(0L, SeekOrigin.End);
                    fileOut.Write(new byte[padding]);
                }
                velvovoStream.Seek(prevWritePosition, SeekOrigin.Begin);
                position = velvovoStream.Position;
                fileOut.Write(encoded, 0, encodedLength);
                prevWritePosition += encodedLength;
                position += encodedLength;
                tableOffset = startOffset + headerSize + previewBlockSize + lineNum * 8L;
                velvovoStream.Seek(tableOffset, SeekOrigin.Begin);
                // Stores the absolute end position, including startOffset; ReadLine and ReadByte
                // seek to it directly, and ReadHeaderFromFile subtracts startOffset from the last
                // entry.
                fileOut.Write(BitConverter.GetBytes(position), 0, 8);
                velvovoStream.Flush();
            }
        }

        /// <summary>
        /// Returns 1 with the byte, 0 when the position is past the image or the line table entries
        /// are invalid, and -1 for versions below 7 or without read access. A compressed file
        /// decodes the whole line to return one byte.
        /// </summary>
        public int ReadByte(long lineNum, int color, int byteIndex, out byte data)
        {
            long byteOffset = 0L;
            long offset = 0L;
            long lineStart = 0L;
            long lineEnd = 0L;
            data = 0;
            if (version < 7d)
            {
                return -1;
            }
            byte[] buffer;
            if (version == 7d || compression == CompressionType.NONE)
            {
                if (fileAccess == FileAccess.Read || fileAccess == FileAccess.ReadWrite)
                {
                    lineStart = hBytesPerLine * colorMap.NumberOfColors;
                    byteOffset = lineStart * lineNum + hBytesPerLine * color + byteIndex;
                    offset = startOffset + headerSize + previewBlockSize + byteOffset;
                    buffer = new byte[hBytesPerLine];
                    if (offset >= startOffset + (long)imageSizeBytes)
                    {
                        return 0;
                    }
                    velvovoStream.Seek(offset, SeekOrigin.Begin);
                    // Reads a full slice length from the position but keeps only its first byte.
                    fileIn.Read(buffer, 0, buffer.Length);
                    data = buffer[0];
                    return 1;
                }
            }
            else if (fileAccess == FileAccess.Read || fileAccess == FileAccess.ReadWrite)
            {
                if (lineNum == 0L)
                {
                    lineStart = startOffset + headerSize + previewBlockSize + vDots * 8L;
                }
                else
                {
                    offset = startOffset + headerSize + previewBlockSize + (lineNum - 1L) * 8L;
                    velvovoStream.Seek(offset, SeekOrigin.Begin);
                    buffer = new byte[8];
                    fileIn.Read(buffer, 0, 8);
                    lineStart = BitConverter.ToInt64(buffer, 0);
                }
                offset = startOffset + headerSize + previewBlockSize + lineNum * 8L;
                buffer = new byte[8];
                velvovoStream.Seek(offset, SeekOrigin.Begin);
                fileIn.Read(buffer, 0, 8);
                lineEnd = BitConverter.ToInt64(buffer, 0);
                if (lineStart < 0L || lineEnd < lineStart || lineEnd > velvovoStream.Length || lineEnd - lineStart > int.MaxValue)
                {
                    return 0;
                }
                int bytesRead = 0;
                bytesRead = Convert.ToInt32(lineEnd - lineStart);
                velvovoStream.Seek(lineStart, SeekOrigin.Begin);
                buffer = new byte[bytesRead];
                bytesRead = fileIn.Read(buffer, 0, bytesRead);
                byte[] decoded = new byte[hBytesPerLine * colorMap.NumberOfColors];
                if (compression == CompressionType.PACKBITS)
                {
                    PackbitsCompression.Decode(decoded, 0, decoded.Length, buffer, bytesRead);
                }
                data = decoded[hBytesPerLine * color + byteIndex];
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Overwrites one byte in place in an uncompressed file. Compressed files throw because the
        /// encoded line could change length, and without write access nothing happens.
        /// </summary>
        public void WriteByte(long lineNum, int color, int byteIndex, byte data)
        {
            long lineLength = 0L;
            long byteOffset = 0L;
            long offset = 0L;
            currentLineNumber = lineNum;
            if (version == 7d || compression == CompressionType.NONE)
            {
                if (fileAccess == FileAccess.ReadWrite || fileAccess == FileAccess.Write)
                {
                    lineLength = hBytesPerLine * colorMap.NumberOfColors;
                    byteOffset = lineLength * lineNum + hBytesPerLine * color + byteIndex;
                    offset = startOffset + headerSize + previewBlockSize + byteOffset;
                    velvovoStream.Seek(offset, SeekOrigin.Begin);
                    fileOut.Write(data);
                    velvovoStream.Flush();
                    return;
                }
            }
            else
            {
                throw new NotImplementedException("Writing a single byte to a compressed file is not supported since chaning one byte may change the compressed data line length, possibly overwriting data for the following line.");
            }
        }

        /// <summary>
        /// Uncompressed lines are appended at the end of the file, so the file must end exactly
        /// where the previous line ended. Compressed lines go to the line after the last one passed
        /// to WriteLine or WriteByte.
        /// </summary>
        public void WriteNextLine(ImageLine line)
        {
            if (version == 7d || compression == CompressionType.NONE)
            {
                if (fileAccess == FileAccess.ReadWrite || fileAccess == FileAccess.Write)
                {
                    velvovoStream.Seek(0L, SeekOrigin.End);
                    ColorLine colorLine;
                    foreach (string color in colorMap.Colors)
                    {
                        colorLine = line.GetColorLine(color);
                        fileOut.Write(colorLine.LineData);
                    }
                    velvovoStream.Flush();
                    return;
                }
            }
            else
            {
                currentLineNumber++;
                WriteLine(currentLineNumber, line);
            }
        }

        #endregion

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Name: ");
            builder.Append(imageName);
            builder.AppendLine();
            builder.Append("Version: ");
            builder.Append(version);
            builder.AppendLine();
            builder.Append("Compression: ");
            builder.Append(compression.ToString());
            builder.AppendLine();
            builder.Append("hDPI: ");
            builder.Append(hDpi);
            builder.AppendLine();
            builder.Append("vDPI: ");
            builder.Append(vDpi);
            builder.AppendLine();
            builder.Append("hDots: ");
            builder.Append(hDots);
            builder.AppendLine();
            builder.Append("vDots: ");
            builder.Append(vDots);
            builder.AppendLine();
            builder.Append("hInches: ");
            // Both divisions are long by double, so a zero resolution gives Infinity or NaN rather
            // than throwing.
            builder.Append(hDots / hDpi);
            builder.AppendLine();
            builder.Append("vInches: ");
            builder.Append(vDots / vDpi);
            return builder.ToString();
        }

        #region Properties

        /// <summary>
        /// Setting this does not update pixelsPerByte or hBytesPerLine until WriteHeaderToFile
        /// recomputes them.
        /// </summary>
        public int BitsPerPixel
        {
            get { return bpp; }
            set { bpp = value; }
        }

        public CompressionType Compression
        {
            get { return compression; }
            set { compression = value; }
        }

        /// <summary>
        /// Bytes in one colour's slice of a line, not the whole line across all colours.
        /// </summary>
        public long LineLengthBytes
        {
            get { return hBytesPerLine; }
        }

        public int HorizontalCopies
        {
            get { return hCopies; }
            set { hCopies = value; }
        }

        public int VerticalCopies
        {
            get { return vCopies; }
            set { vCopies = value; }
        }

        public double HorizontalCopyGap
        {
            get { return hCopyGap; }
            set { hCopyGap = value; }
        }

        public double VerticalCopyGap
        {
            get { return vCopyGap; }
            set { vCopyGap = value; }
        }

        public double HorizontalDotsPerInch
        {
            get { return hDpi; }
            set { hDpi = value; }
        }

        public double VerticalDotsPerInch
        {
            get { return vDpi; }
            set { vDpi = value; }
        }

        public double XOffset
        {
            get { return xOffset; }
            set { xOffset = value; }
        }

        public double YOffset
        {
            get { return yOffset; }
            set { yOffset = value; }
        }

        public double MediaWidth
        {
            get { return mediaWidth; }
        }

        public double MediaHeight
        {
            get { return mediaHeight; }
        }

        public double MediaThickness
        {
            get { return mediaThickness; }
        }

        public int PrintModePasses
        {
            get { return printModePasses; }
            set { printModePasses = value; }
        }

        public double PrintModeHorizontalDpi
        {
            get { return printModeHDpi; }
            set { printModeHDpi = value; }
        }

        public double PrintModeVerticalDpi
        {
            get { return printModeVDpi; }
            set { printModeVDpi = value; }
        }

        public PrintDirection PrintModeDirection
        {
            get { return printModeDirection; }
            set { printModeDirection = value; }
        }

        public int PrintModeInterleave
        {
            get { return printModeInterleave; }
            set { printModeInterleave = value; }
        }

        /// <summary>
        /// Stream position where this image's header starts.
        /// </summary>
        public long FileOffset
        {
            get { return startOffset; }
        }

        public bool TestPrint
        {
            get { return testPrint; }
            set { testPrint = value; }
        }

        #endregion
    }
}

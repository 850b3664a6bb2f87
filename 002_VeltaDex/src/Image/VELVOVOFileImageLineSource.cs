using System;
using System.IO;

namespace VeltaDex.Image
{
    /// <summary>
    /// Implements a line source that reads data from an VELVOVO file 2.0 or 3.0 image.
    /// This class guarantees that the ImageLine objects it returns will not be re-used,
    /// so it should be safe in code that caches lines.
    /// </summary>
    public class VELVOVOFileImageLineSource : ImageLineSource
    {
        /// <summary>
        /// Temporary internal line storage for reading lines off the VELVOVO file so they can be returned as an ImageLine object.
        /// </summary>
        protected byte[][] tempLines;

        /// <summary>
        /// The VELVOVO file being read. Don't use or change this elsewhere.
        /// </summary>
        /// <remarks>
        /// It is available to class consumers who want to probe the VELVOVO header for additional meta-data that doesn't map onto the core base class values.
        /// </remarks>
        protected VELVOVOFile3 sourceFile;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="file">The file name.</param>
        public VELVOVOFileImageLineSource(string file, bool isMaskFile)
        {
            
            fileName = file;
            this.isMaskFile = isMaskFile;
            // This is the default vertical resolution, used until Open takes the value from the
            // file.
            vDotsPerInch = 200;
        }

        public VELVOVOFileImageLineSource(string file, bool isMaskFile, ColorMap map)
        {
            fileName = file;
            // Open replaces this copy with the file's own color map.
            colorMap = new ColorMap(map);
            vDotsPerInch = 200;
            this.isMaskFile = isMaskFile;

        }

        /// <summary>
        /// Alternate Constructor for a preexisting VELVOVOFile3 object.
        /// </summary>
        /// <param name="file">The file object.</param>
        /// <exception cref="System.NullReferenceException">If the file object is null.</exception>
        public VELVOVOFileImageLineSource(VELVOVOFile3 file, bool isMaskFile)
        {
            if (file == null)
            {
                fileName = null;
                colorMap = null;
                // A null file object throws explicitly, after the name and map are cleared.
                throw new NullReferenceException();
            }
            else
                sourceFile = file;
            // This constructor leaves fileName null, so OpenFile never builds a new file object,
            // and Open sets filePath to null.
            this.isMaskFile = isMaskFile;
        }
               
        /// <summary>
        /// Opens the VELVOVO file if it is not already open. If it is open, reaffirms that it is open.
        /// </summary>
        protected bool OpenFile()
        {
            if (opened)
                return true;

            if (sourceFile == null && fileName != null)
            {
                sourceFile = new VELVOVOFile3(fileName, FileMode.Open, FileAccess.Read);
                                              
                if (!sourceFile.Open())
                {
                    sourceFile.Dispose();
                    opened = false;
                    return false;
                }

                if (!sourceFile.IsValid())
                {
                    sourceFile.Dispose();
                    opened = false;
                    return false;
                }

                opened = true;
            }
            else if (sourceFile != null && !sourceFile.IsValid())
            {
                if (!sourceFile.Open())
                {
                    sourceFile.Dispose();
                    opened = false;
                    return false;
                }
            }
            // All paths end here. At least one of a file object or a file name must have been
            // given, or sourceFile is still null at this point.
            if (!sourceFile.IsValid())
            {
                sourceFile.Dispose();
                opened = false;
                return false;
            }

            opened = true;
            return true;            
        }

        #region ImageLineSource Members
        /// <summary>
        /// Open the VELVOVO file if it is not open and extract all the properties into local variables so they are available in read-only
        /// accessor properties without references to the VELVOVO open/closed state.
        /// </summary>
        /// <returns>True if the file was opened.</returns>
        public override bool Open()
        {
            if (opened)
                return true;

            if (!OpenFile())
                return false;

            filePath = fileName;
            // This replaces any map passed to the constructor.
            colorMap = sourceFile.ColorMap;
            vDots = sourceFile.VerticalDots;
            hDots = sourceFile.HorizontalDots;

            hDotsPerInch = sourceFile.HorizontalDotsPerInch;
            vDotsPerInch = sourceFile.VerticalDotsPerInch;
            bpp = sourceFile.BitsPerPixel;
            hBytes = (int)sourceFile.LineLengthBytes;

            // One buffer per color, each hBytes long. They are reused for every read, while the
            // returned ImageLine is new on each call.
            tempLines = new byte[colorMap.NumberOfColors][];
            for (int c = 0; c < colorMap.NumberOfColors; c++)
            {
                tempLines[c] = new byte[hBytes];
            }

            if (sourceFile.Preview != null)
                preview = sourceFile.Preview;

            sourceSizeBytes = sourceFile.ImageSizeBytes;

            return true;
        }

        /// <summary>
        /// Closes the VELVOVO file. Supports calls to Open.
        /// </summary>
        
        public override void Dispose()
        {
            if (sourceFile != null)
                sourceFile.Dispose();

            if (preview != null)
                preview.Dispose();

            opened = false;
        }
        /// <summary>
        /// Gets the next line of data on the VELVOVO file, wrapping around if the file is a digital mask image
        /// and the read gets to the end of the file.
        /// </summary>
        /// <param name="imageLine">Returns the line data read.</param>
        /// <returns>True if the entire line was successfully read.</returns>
        public override bool ReadNextLine(out ImageLine imageLine)
        {
            int bytesRead = 0;
            imageLine = new ImageLine();
            imageLine.LineColorMap = colorMap;
            imageLine.LineLength = hBytes;
            imageLine.LineNumber = lineIndex;

            if (isMaskFile && lineIndex >= vDots) //cycle around a mask file
                lineIndex = 0;
            else 
                if (!isMaskFile) //if this is not a mask file and the read is off the end of the current header descriptor, this is also an error
                {
                    if (lineIndex >= sourceFile.VerticalDots || lineIndex < 0)
                        return false;
                }

            for (int color = 0; color < tempLines.Length; color++) //one pass through the file per color, because we need to keep the data organized by color until we're ready
            {
                // Each color is read into its own buffer. A short read fails the whole line and
                // leaves lineIndex unadvanced, though buffers of earlier colors may already hold
                // the new data.
                bytesRead = sourceFile.ReadLine(lineIndex, color, ref tempLines[color], hBytes);
                if (bytesRead != imageLine.LineLength) //bail out if we got an error or if we didn't read enough data
                    return false;
            }

            imageLine.FillLine(fileName, lineIndex, colorMap, ref tempLines);
            // The index advances only after every color has been read in full.
            lineIndex++;

            return true;
        }
        /// <summary>
        /// Reads the given line.
        /// </summary>
        /// <param name="imageLine">Parameter to store the returned data.</param>
        /// <param name="lineNumber">The line number to read.</param>
        /// <returns>True if the line was read successfully.</returns>
        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            lineIndex = lineNumber;
            bool val = ReadNextLine(out imageLine);
            return val;
        }

        /// <summary>
        /// Reads the given line using a 64-bit line number.
        /// </summary>
        /// <param name="imageLine">Parameter to store the returned data.</param>
        /// <param name="lineNumber">The 64-bit line number to read.</param>
        /// <returns>True if the line was read successfully.</returns>
        public override bool ReadLine(long lineNumber, out ImageLine imageLine)
        {
            lineIndex = lineNumber;
            bool val = ReadNextLine(out imageLine);
            return val;
        }

        /// <summary>
        /// Returns the color map associated with the file.
        /// </summary>
        /// <returns>The VELVOVOFile color map.</returns>
        public override ColorMap GetColorMap()
        {
            return this.colorMap;
        }

        /// <summary>
        /// Gets the human-readable header from the VELVOVO file.
        /// </summary>
        public override string Header
        {
            // This reads straight from the file object. That object exists only after OpenFile, or
            // when it was passed to the constructor.
            get { return sourceFile.Header; }
        }

        #endregion
    }
}

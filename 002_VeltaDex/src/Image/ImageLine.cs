/*
 * Models one scan line of an image as one ColorLine per color channel, plus a line number, byte
 * length, image name and a ColorMap naming the channels. The FillLine overloads load channels from
 * raw byte arrays or from existing ColorLines, ConvertToGapLine builds blank filler lines such as
 * ImageCache's padding, and ResizeLine, InsertLine and GetLineFragment reshape every channel
 * together. Lookup by color name ignores case; the GetColorLine forms return new objects or fill
 * the caller's, while GetColorLineWithoutCopy and the indexers hand out the stored instances.
 */
using System;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    public class ImageLine
    {
        private long lineNumber;
        /// <summary>
        /// Byte length of each channel, kept in step by FillLine, ResizeLine and ConvertToGapLine,
        /// though the IList FillLine overload leaves it for the caller to set.
        /// </summary>
        private int lineLengthInBytes;
        private List<ColorLine> lineData;
        private ColorMap colorMap;
        private string imageName;

        public ImageLine()
        {
            lineData = new List<ColorLine>();
        }

        public ImageLine(ColorMap map)
            : this()
        {
            // Copies the map, then adds one ColorLine per color in map order, built from the color
            // alone.
            colorMap = new ColorMap(map);
            for (int index = 0; index < colorMap.NumberOfColors; index++)
            {
                lineData.Add(new ColorLine(colorMap.Colors[index]));
            }
        }

        public ImageLine Clone()
        {
            ImageLine clonedLine = new ImageLine();

            // FillLine clones every ColorLine, so the copy shares no channel data with this line.
            clonedLine.FillLine(imageName, LineNumber, lineData);
            // The IList FillLine overload doesn't set the length, so it is copied here or the
            // clone would keep the default of 0.
            clonedLine.LineLength = lineLengthInBytes;

            return clonedLine;
        }

        public void FillLine(string fileName, long lineNum, string[] colors, ref byte[][] lines)
        {
            if (colors == null)
                throw new ArgumentNullException("Color list cannot be null.");

            if (colors.Length != lines.Length)
                throw new ArgumentException("Color list and line list must have the same number of elements.");

            lineData.Clear();

            lineNumber = lineNum;
            // Builds a new ColorMap from the names, whereas the ColorMap overload below stores the
            // caller's map object itself.
            colorMap = new ColorMap(colors);
            imageName = fileName;

            for (int index = 0; index < colors.Length; index++)
            {
                lineData.Add(new ColorLine(colors[index], lines[index]));
            }

            // The length comes from the first channel, so at least one color is needed; with none,
            // the List indexer throws ArgumentOutOfRangeException after the line has already been
            // cleared.
            lineLengthInBytes = lineData[0].Length;
        }

        public void FillLine(string fileName, long lineNum, ColorMap colors, ref byte[][] lines)
        {
            if (colors == null)
                throw new ArgumentNullException("Color list cannot be null.");

            if (colors.NumberOfColors != lines.Length)
                throw new ArgumentException("Color list and line list must have the same number of elements.");

            lineNumber = lineNum;
            colorMap = colors;
            imageName = fileName;

            // This overload swaps in a new list rather than clearing, so a list obtained earlier
            // from LineData keeps the old channels.
            lineData = new List<ColorLine>();

            for (int index = 0; index < colors.NumberOfColors; index++)
            {
                lineData.Add(new ColorLine(colors[index], lines[index]));
            }

            lineLengthInBytes = lineData[0].Length;
        }

        public void FillLine(string fileName, long lineNum, IList<ColorLine> lines)
        {
            string[] colorLineNames = new string[lines.Count];

            lineNumber = lineNum;
            imageName = fileName;

            lineData.Clear();

            for (int index = 0; index < lines.Count; index++)
            {
                colorLineNames[index] = lines[index].ColorName;
                // Names go into the rebuilt ColorMap in list order, so map positions match channel
                // positions.
                lineData.Add(lines[index].Clone());
            }

            colorMap = new ColorMap(colorLineNames);
        }

        public void ResizeLine(int width)
        {
            if (lineData.Count > 0)
            {
                for (int index = 0; index < lineData.Count; index++)
                {
                    lineData[index].ResizeLine(width);
                }
                lineLengthInBytes = width;
            }
        }
        public void ResizeLine(int pixels, int bpp)
        {
            // Length in bytes holds pixels times bpp bits, e.g. 100 pixels at 2 gives 25.
            int resizedLength = (pixels * bpp + 7) / 8;
            if (lineData.Count > 0)
            {
                for (int index = 0; index < lineData.Count; index++)
                {
                    lineData[index].ResizeLine(resizedLength);
                }
                lineLengthInBytes = resizedLength;
            }
        }


        public void ClearLine()
        {
            // Marks the line as unused with number -1 and a length of 1, which matches the
            // one-byte channels the single-argument ConvertToGapLine adds.
            lineNumber = -1;
            lineLengthInBytes = 1;
            if (lineData != null)
            {
                lineData.Clear();
            }
        }

        public ColorLine GetColorLine(string color)
        {
            string lowerColor = color.ToLower();
            // Compares lowercase forms, so names differing only in case match; if names repeat,
            // the first channel in list order wins.
            ColorLine line = lineData.Find(delegate(ColorLine cl) { return cl.ColorName.ToLower() == lowerColor; });
            if (line != null)
            {
                return new ColorLine(line);
            }
            // A missing color yields a new channel of that name at the current line length rather
            // than null, unlike the string indexer.
            return new ColorLine(color, lineLengthInBytes);
        }

        public void SetColorLine(string color, ColorLine newLine)
        {
            string lowerColor = color.ToLower();
            ColorLine line = lineData.Find(delegate(ColorLine cl) { return cl.ColorName.ToLower() == lowerColor; });
            // Unknown colors are ignored; a match has its data replaced through FillLine and stays
            // the same object in the list.
            if (line != null)
            {
                line.FillLine(newLine);
            }
        }

        public void GetColorLine(ColorLine colorLine, string color)
        {
            string lowerColor = color.ToLower();
            ColorLine line = lineData.Find(delegate(ColorLine cl) { return cl.ColorName.ToLower() == lowerColor; });
            if (line != null)
            {
                colorLine.FillLine(line);
            }
            else
            {
                // The caller's object is refilled either way, with a blank channel of the current
                // length when the color is absent.
                colorLine.FillLine(new ColorLine(color, lineLengthInBytes));
            }
            line = null;
        }

        public ColorLine GetColorLineWithoutCopy(string color)
        {
            string lowerColor = color.ToLower();
            ColorLine line = lineData.Find(delegate(ColorLine cl) { return cl.ColorName.ToLower() == lowerColor; });
            if (line != null)
            {
                // The stored instance is returned, so writes to it change this line; only the
                // missing-color fallback is a new object.
                return line;
            }
            return new ColorLine(color, lineLengthInBytes);
        }

        public void ConvertToGapLine(ColorMap colors)
        {
            ClearLine();
            colorMap = new ColorMap(colors);
            for(int index = 0; index < colors.NumberOfColors; index++)
            {
                lineData.Add(new ColorLine(colors[index], 1));
            }
        }

        public void ConvertToGapLine(ColorMap colors, int width)
        {
            ClearLine();
            colorMap = new ColorMap(colors);
            for (int index = 0; index < colors.NumberOfColors; index++)
            {
                lineData.Add(new ColorLine(colors[index], width));
            }
            lineLengthInBytes = width;
        }

        public void ConvertToGapLine(ColorMap colors, long width)
        {
            ClearLine();
            colorMap = new ColorMap(colors);
            for (int index = 0; index < colors.NumberOfColors; index++)
            {
                lineData.Add(new ColorLine(colors[index], width));
            }
            lineLengthInBytes = (int)width;
        }

        public void InsertLine(ImageLine line, int offset, int count)
        {
            // A null or channel-less source line leaves this line unchanged, color map included.
            if ((line != null) && (line.lineData.Count > 0))
            {
                colorMap = new ColorMap(line.LineColorMap);
                //check to see if we need to resize line
                if (LineLength < offset + count)
                {
                    // Grows every channel to offset plus count bytes first, e.g. length 100 with
                    // offset 96 and count 8 becomes 104, so the insert fits.
                    ResizeLine(offset + count);
                }
                for (int index = 0; index < line.lineData.Count; index++)
                {
                    // Channels are paired by position, not name, so this line needs at least as
                    // many channels as the source, in the same color order.
                    lineData[index].InsertLine(line.lineData[index], offset, count);
                }
            }
        }

        public ImageLine GetLineFragment(int offset, int length)
        {
            ImageLine newLine = new ImageLine(LineColorMap);
            // The constructor already added an empty channel per color; they are cleared so only
            // the fragments remain, one per channel in the same order.
            newLine.lineData.Clear();
            for (int index = 0; index < lineData.Count; index++)
            {
                newLine.lineData.Add(lineData[index].GetLineFragment(offset, length));
            }
            // The fragment's length equals the requested length, e.g. offset 10 and length 4 gives
            // a 4-byte line.
            newLine.lineLengthInBytes = length;
            return newLine;
        }


        public string ImageName
        {
            get { return imageName; }
            set { imageName = value; }
        }

        public long LineNumber
        {
            get { return lineNumber; }
            set { lineNumber = value; }
        }

        public int LineLength
        {
            get { return lineLengthInBytes; }
            set { lineLengthInBytes = value; }
        }

        public ColorMap LineColorMap
        {
            get { return colorMap; }
            set { colorMap = value; }
        }

        public List<ColorLine> LineData
        {
            get { return lineData; }
        }

        public ColorLine this[int index]
        {
            get
            {
                return lineData[index];
            }
            set
            {
                lineData[index] = value;
            }
        }

        /// <summary>
        /// Case-insensitive like GetColorLine, but returns the stored ColorLine, or null when the
        /// color is absent.
        /// </summary>
        public ColorLine this[string color]
        {
            get
            {
                for (int index = 0; index < lineData.Count; index++)
                {
                    if (lineData[index].ColorName.ToLower() == color.ToLower())
                    {
                        return lineData[index];
                    }
                }
                return null;
            }
        }
    }
}

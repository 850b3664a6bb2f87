/*
 * Joins two sources into one line source. Each output line holds the first source's line data
 * followed by the second's, tagged with a combined color map that lists the first map's colors and
 * then the second's. Open must run before any read, because it builds the combined map that
 * MergeImageLines attaches to every output line. Both sources are read at the same line position,
 * and if either read fails, the merged read fails.
 */
using System;

namespace VeltaDex.Image
{
    /// <summary>
    /// Takes image lines from two sources and leaves the color information in place.
    /// </summary>
    public class SourceMergingImageLineSource : ImageLineSource
    {
        /// <summary>
        /// The first source of data.
        /// </summary>
        protected ImageLineSource first;
        /// <summary>
        /// The other source of data.
        /// </summary>
        protected ImageLineSource second;

        protected ColorMap firstColorMap;
        protected ColorMap secondColorMap;

        public SourceMergingImageLineSource(ImageLineSource first, ImageLineSource second)
        {
            this.first = first;
            this.second = second;
        }

        public override void Dispose()
        {
            if (first != null)
                first.Dispose();
            if (second != null)
                second.Dispose();
        }

        public override bool Open()
        {
            if (opened)
                return true;
            // Because of the short-circuit, the second source is not opened when the first fails.
            if (!first.Open() || !second.Open())
                return false;

            CopyMetadata(first);
            // All other metadata comes from the first source alone; only the size sums both.
            this.sourceSizeBytes = first.SourceSizeBytes + second.SourceSizeBytes;

            colorMap = new ColorMap();
            firstColorMap = first.GetColorMap();
            secondColorMap = second.GetColorMap();
            
            // Any color present in both maps throws after both sources are open, and opened stays
            // false.
            for(int i = 0; i < firstColorMap.NumberOfColors; i++)
            {
                if(secondColorMap.Colors.Contains(firstColorMap.Colors[i]))
                throw new ApplicationException("Color maps cannot contain shared colors.");
            }

            colorMap.Colors.AddRange(firstColorMap.Colors);
            colorMap.Colors.AddRange(secondColorMap.Colors);
            this.opened = true;
            return true;
        }

        public override bool ReadNextLine(out ImageLine imageLine)
        {
            ImageLine line1;
            ImageLine line2;
           
            // The second source is advanced only when the first read succeeds.
            if (!first.ReadNextLine(out line1) || !second.ReadNextLine(out line2))
            {
                imageLine = null;
                return false;
            }

            imageLine = MergeImageLines(line1, line2);
            
            return true;
        }

        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            ImageLine line1;
            ImageLine line2;
            // Unlike ReadNextLine, both sources are always read here, even when the first read
            // fails.
            bool val = true;
            if (!first.ReadLine(lineNumber, out line1))
                val = false;
            if (!second.ReadLine(lineNumber, out line2))
                val = false;
            if (!val)
            {
                imageLine = null;
                return false;
            }

            imageLine =  MergeImageLines(line1, line2);
            // Replaces the number copied from the first line with the requested one.
            imageLine.LineNumber = lineNumber;            
            
            return val;
        }
        protected ImageLine MergeImageLines(ImageLine firstLine, ImageLine secondLine)
        {
            ImageLine returnLine = new ImageLine(this.colorMap);
            // Clearing first leaves LineData as exactly the first line's entries followed by the
            // second's.
            returnLine.LineData.Clear();
            returnLine.LineData.AddRange(firstLine.LineData);
            returnLine.LineData.AddRange(secondLine.LineData);

            // The longer of the two inputs is used, so lengths of 100 and 80 give 100.
            returnLine.LineLength = Math.Max(firstLine.LineLength, secondLine.LineLength);
            returnLine.LineNumber = firstLine.LineNumber;
            return returnLine;
        }
    }
}

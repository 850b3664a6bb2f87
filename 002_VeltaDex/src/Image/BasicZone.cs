/*
 * BasicZone holds a rectangular image plane as an array of ColorLine rows, one per vertical dot,
 * plus a width, a height and a start/end row window. A zone can be loaded from a VELVOVO file
 * source by taking one named color from each line, built blank, copied deeply, or tiled and
 * cropped from one or more other zones so that every row matches a requested width. OR, AND and
 * XOR combine another zone into this one row by row, and tile the argument first when it is
 * smaller. INVERT, the rotations and the reversals also rewrite the rows of this zone in place.
 */
using System;
using System.Linq;

namespace VeltaDex.Image
{
    public class BasicZone
    {
        private string name;

        private int width;
        private int height;
        /// <summary>
        /// There are height entries, and each one holds a whole row; the row-level work is done by
        /// ColorLine helpers whose results are stored back here.
        /// </summary>
        private ColorLine[] lines;
        /// <summary>
        /// The constructors set this window to cover every row, from 0 to height - 1.
        /// </summary>
        private int startPos;
        private int endPos;

        public string Name { get { return name; } }
        public int Width { get { return width; } }
        public int Height { get { return height; } }

        /// <summary>
        /// Hands out the stored row itself rather than a clone, so a caller who changes it changes
        /// this zone.
        /// </summary>
        public ColorLine this[int index] { get { return lines[index]; } }

        /// <summary>
        /// Returns null when the source cannot be opened. Otherwise the width comes from the line
        /// length in bytes and the height from the vertical dot count. Rows are filled in read
        /// order, so the source must yield no more lines than VerticalDots, and any rows it does
        /// not yield stay null.
        /// </summary>
        public static BasicZone CreateFromFile(string name, string fileName, string color)
        {
            BasicZone bz = null;
            VELVOVOFileImageLineSource velvovo = new VELVOVOFileImageLineSource(fileName, false);
            ImageLine sourceLine;
            if (velvovo.Open())
            {
                int lineIndex = 0;
                bz = new BasicZone(name);
                bz.width = (int)velvovo.LineLengthBytes;
                bz.height = (int)velvovo.VerticalDots;
                bz.lines = new ColorLine[bz.height];
                try
                {
                    while (velvovo.ReadNextLine(out sourceLine))
                    {
                        ColorLine cl = sourceLine[color];
                        bz.lines[lineIndex++] = cl;
                    }
                }
                finally
                {
                    // The source is disposed in finally, so it is released even if reading or
                    // indexing throws.
                    velvovo.Dispose();
                }
                bz.startPos = 0;
                bz.endPos = bz.height - 1;
            }
            return bz;
        }

        /// <summary>
        /// Sets only the name; CreateFromFile fills in the size and the rows afterwards.
        /// </summary>
        private BasicZone(string name)
        {
            this.name = name;
        }

        public BasicZone(string name, int width, int height)
        {
            this.name = name;
            this.width = width;
            this.height = height;
            lines = new ColorLine[height];
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                // Each blank row gets the zone's name and the full width.
                lines[lineIndex] = new ColorLine(name, width);
            }
            startPos = 0;
            endPos = height - 1;
        }

        public int StartPostion
        {
            get { return startPos; }
            set { startPos = value; }
        }
        
        public int EndPosition
        {
            get { return endPos; }
            set { endPos = value; }
        }
        
        public BasicZone(BasicZone bz)
        {
            name = bz.name;
            width = bz.width;
            height = bz.height;
            lines = new ColorLine[height];
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                // Each row is cloned rather than shared, so later in-place edits to either zone do
                // not reach the other.
                lines[lineIndex] = bz.lines[lineIndex].Clone();
            }
            startPos = bz.startPos;
            endPos = bz.endPos;
        }

        /// <summary>
        /// Builds a height-by-width window into bz that wraps around. Row i takes source row (i +
        /// yoffset) % bz.height; for example, with bz.height 4, yoffset 3 and height 6 the rows are
        /// 3,0,1,2,3,0. Each row is rotated left by xoffset when that is positive, then tiled wider
        /// or cut down to width.
        /// </summary>
        public BasicZone(BasicZone bz, int xoffset, int yoffset, int height, int width)
        {
            name = bz.name;
            this.width = width;
            this.height = height;
            lines = new ColorLine[height];
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                lines[lineIndex] = bz.lines[(lineIndex + yoffset) % bz.height].Clone();
                if (xoffset > 0)
                    lines[lineIndex].ShiftLeftRotate(xoffset);
                if ( lines[lineIndex].Length < width )
                    lines[lineIndex] = ColorLine.DupExpand(lines[lineIndex], width - lines[lineIndex].Length);
                else if ( lines[lineIndex].Length > width )
                    lines[lineIndex].ResizeLine(width );

            }
            startPos = 0;
            endPos = height - 1;
       }
        
        /// <summary>
        /// With a single zone, its rows are repeated vertically and sized to width. With several
        /// zones, the height is split into equal bands, one per zone, and each band tiles its own
        /// zone. This needs at least one zone and a height no smaller than the zone count, or
        /// segmentHeight becomes 0 and the division fails.
        /// </summary>
        public BasicZone(BasicZone[] bzs, int height, int width)
        {
            int numZones = bzs.Length;
            int bzIndex, lineIndex;
            if (numZones == 1)
            {
                name = bzs[0].name;
                this.width = width;
                this.height = height;
                lines = new ColorLine[height];
                for (lineIndex = 0; lineIndex < height; lineIndex++)
                {
                    lines[lineIndex] = bzs[0].lines[lineIndex % bzs[0].height].Clone();
                    if (lines[lineIndex].Length < width)
                        lines[lineIndex] = ColorLine.DupExpand(lines[lineIndex], width - lines[lineIndex].Length);
                    else if ( lines[lineIndex].Length > width )
                        lines[lineIndex].ResizeLine(width);
                }
                startPos = 0;
                endPos = height - 1;
            }
            else
            {
                int segmentHeight = height / numZones;
                name = "GradientZone";
                this.width = width;
                this.height = height;
                lines = new ColorLine[height];
                startPos = 0;
                endPos = height - 1;
                for (lineIndex = 0; lineIndex < height; lineIndex++)
                {
                    // For example, height 10 with 3 zones gives segmentHeight 3, so rows 0-2, 3-5
                    // and 6-8 map to zones 0, 1 and 2. Row 9 computes index 3, which is clamped to
                    // zone 2 with relative row 3 and then wrapped by the zone's own height.
                    bzIndex = lineIndex / segmentHeight;
                    if (bzIndex >= numZones)
                        bzIndex = numZones - 1;
                    int relativeLineIndex = lineIndex - bzIndex * segmentHeight;
                    BasicZone bz = bzs[bzIndex];
                    lines[lineIndex] = bz.lines[relativeLineIndex % bz.height].Clone();
                    if (lines[lineIndex].Length < width)
                        lines[lineIndex] = ColorLine.DupExpand(lines[lineIndex], width - lines[lineIndex].Length);
                    else if (lines[lineIndex].Length > width)
                        lines[lineIndex].ResizeLine(width);
                }
            }
        }

        /// <summary>
        /// this = this | bz 
        /// </summary>
        public void OR(BasicZone bz)
        {
            if (bz == null)
                throw new Exception("null pointer passed as OR parameter");

            // When this zone is wider or taller, a copy of bz is tiled up to size, so the caller's
            // zone is never altered. A dimension in which bz is already large enough is left as it
            // is, because DupExpand ignores values that are not positive.
            if (width > bz.width || height > bz.height)
            {
                bz = new BasicZone(bz);
                bz.DupExpand(width - bz.width, height - bz.height);
            }

            // Only this zone's height rows are combined, so any extra rows of bz are ignored.
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                lines[lineIndex] = ColorLine.OR(lines[lineIndex], bz[lineIndex]);
            }
        }

        /// <summary>
        /// this = this & bz
        /// </summary>
        public void AND(BasicZone bz)
        {
            if (bz == null)
                throw new Exception("null pointer passed as OR parameter");

            // Applies the same tiling of a copy as OR before the rows are combined.
            if (width > bz.width || height > bz.height)
            {
                bz = new BasicZone(bz);
                bz.DupExpand(width - bz.width, height - bz.height);
            }
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                lines[lineIndex] = ColorLine.AND(lines[lineIndex], bz[lineIndex]);
            }
        }

        /// <summary>
        /// this = this ^ bz
        /// </summary>
        public void XOR(BasicZone bz)
        {
            if (bz == null)
                throw new Exception("null pointer passed as OR parameter");

            // Applies the same tiling of a copy as OR before the rows are combined.
            if (width > bz.width || height > bz.height)
            {
                bz = new BasicZone(bz);
                bz.DupExpand(width - bz.width, height - bz.height);
            }
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                lines[lineIndex] = ColorLine.XOR(lines[lineIndex], bz[lineIndex]);
            }
        }

        public void INVERT()
        {
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                lines[lineIndex] = ColorLine.INVERT(lines[lineIndex]);
            }
        }

        public void RotateShiftX(int shiftLength)
        {
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                lines[lineIndex] = ColorLine.RotateShift(lines[lineIndex], shiftLength);
            }
        }

        public void RotateShiftY(int shiftLength)
        {
            if (shiftLength == 0)
                return;
            // Reduces the shift to the range 1..height. For example, 7 on height 5 becomes 2, and
            // -1 becomes 4; a shift equal to height stays at height and leaves the rows in the
            // same order.
            while (shiftLength > height)
                shiftLength -= height;
            while (shiftLength < 0)
                shiftLength += height;
            // Rows move down by the shift and wrap around. With height 5 and shift 2, old rows 3
            // and 4 are saved, rows 0-2 move to 2-4, and the saved rows go to 0 and 1. Moving from
            // the bottom up avoids overwriting rows that are still needed.
            ColorLine[] temp = new ColorLine[shiftLength];
            int tempStart = height - shiftLength;
            for (int lineIndex = 0; lineIndex < shiftLength; lineIndex++)
                temp[lineIndex] = lines[tempStart + lineIndex];
            for (int lineIndex = height - 1; lineIndex > (shiftLength - 1); lineIndex--)
                lines[lineIndex] = lines[lineIndex - shiftLength];
            for (int lineIndex = 0; lineIndex < shiftLength; lineIndex++)
                lines[lineIndex] = temp[lineIndex];
        }

        public void ReverseX()
        {
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                lines[lineIndex] = ColorLine.Reverse(lines[lineIndex]);
            }
        }

        public void ReverseY()
        {
            ColorLine cl;
            // Swaps rows from both ends toward the middle; with an odd height the middle row stays
            // in place.
            for (int lineIndex = 0; lineIndex < height/2; lineIndex++)
            {
                cl = lines[lineIndex];
                lines[lineIndex] = lines[height - 1 - lineIndex];
                lines[height - 1 - lineIndex] = cl;
            }
        }

        /// <summary>
        /// Widens every row first, so the rows appended afterwards are cloned at the new width.
        /// Values that are not positive are ignored.
        /// </summary>
        public void DupExpand(int expandWidth, int expandHeight)
        {
            if (expandWidth > 0)
            {
                for (int lineIndex = 0; lineIndex < height; lineIndex++)
                {
                    lines[lineIndex] = ColorLine.DupExpand(lines[lineIndex], expandWidth);
                }
                width += expandWidth;
            }
            if (expandHeight > 0)
            {
                Array.Resize<ColorLine>(ref lines, height + expandHeight);
                for (int lineIndex = 0; lineIndex < expandHeight; lineIndex++)
                {
                    // The new rows repeat the existing ones from the top. When expandHeight is
                    // larger than height, later copies read rows appended earlier in this loop, so
                    // the pattern keeps repeating: with height 2 and expand 3, the new rows are
                    // copies of rows 0, 1, 0.
                    lines[height + lineIndex] = lines[lineIndex].Clone();
                }
                height += expandHeight;
            }
        }
    }
}

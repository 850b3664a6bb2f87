/*
 * Static helpers that pad a byte list to a block multiple, blank and width-match color lines, test
 * arrays for all zeros, and convert degrees to radians.
 */
using System;
using System.Collections.Generic;
using VeltaDex.Image;
namespace VeltaDex.Head
{
    public static class Helper
    {
        /// <summary>
        /// Appends zeros until Count is a multiple of blockSize: Count 1000 with block 512 leaves
        /// remainder 488, so 24 zeros give 1024. Null data is ignored, and blockSize 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static void AlignToBlock(List<byte> data, int blockSize)
        {
            if (data != null)
            {
                int i = data.Count % blockSize;
                if (i != 0)
                {
                    i = blockSize - i;
                }
                for (; i > 0; i--)
                {
                    data.Add(0);
                }
            }
        }

        public static void BlankLines(List<ColorLine> lines)
        {
            if (lines != null)
            {
                for (int i = lines.Count; i > 0; )
                {
                    i--;
                    lines[i].BlankLineData();
                }
            }
        }

        /// <summary>
        /// Resizes every line to the widest length rounded up to even and returns that width:
        /// lengths 5 and 7 both become 8. Null or empty input returns 0.
        /// </summary>
        public static int MatchColorLineWidths(List<ColorLine> lines)
        {
            int maxPixelCount = 0;
            if (lines != null)
            {
                int count = lines.Count;
                for (int j = 0; j < count; j++)
                {
                    int currentPixelCount = lines[j].Length;
                    maxPixelCount = currentPixelCount > maxPixelCount ? currentPixelCount : maxPixelCount;
                }
                //round width up to nearest multiple of two
                if (maxPixelCount % 2 != 0)
                {
                    maxPixelCount++;
                }
                for (int j = 0; j < count; j++)
                {
                    if (lines[j].Length != maxPixelCount)
                    {
                        lines[j].ResizeLine(maxPixelCount);
                    }
                }
            }
            return maxPixelCount;
        }

        /// <summary>
        /// An empty array returns true; a null one makes Array.TrueForAll throw
        /// ArgumentNullException.
        /// </summary>
        public static bool IsArrayBlank(byte[] data)
        {
            return Array.TrueForAll(data, b => b == 0);
        }

        public static double DegreesToRadians(double degrees)
        {
            return degrees * (Math.PI / 180.0);
        }
    }

}

/*
 * Covers rows startPos..endPos, both inclusive, with a vertical stack of subzones. A row inside
 * the span is found by walking the stack and subtracting each subzone's height. ComplimentSubZones
 * rewrites the last subzone so that, in every row, the subzones never share a bit and together set
 * all bits, and then checks the result. Copies duplicate every subzone, and RotateShiftX passes
 * the shift down to each one.
 */
using System;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    public class TileZone
    {
        /// <summary>
        /// Ordered top to bottom; this order decides which rows each subzone covers.
        /// </summary>
        private List<BasicZone> subZones;
        private int startPos;
        private int endPos;
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
        }
        public int StartPosition
        {
            get
            {
                return startPos;
            }
            set
            {
                startPos = value;
            }
        }
        public int EndPosition
        {
            get
            {
                return endPos;
            }
            set
            {
                endPos = value;
            }
        }

        public int NumberOfSubZones
        {
            get
            {
                return subZones.Count;
            }
        }
        public TileZone(string name,int startPos,
            int endPos)
        {
            this.name = name;
            this.startPos = startPos;
            this.endPos = endPos;
            subZones = new List<BasicZone>();
        }

        /// <summary>
        /// Copies every subzone through the BasicZone copy constructor, so the two zones share no
        /// subzone objects.
        /// </summary>
        public TileZone(TileZone tz)
        {
            this.name = tz.name;
            this.startPos = tz.startPos;
            this.endPos = tz.endPos;
            this.subZones = new List<BasicZone>(tz.subZones.Count);
            for (int i = 0; i < tz.subZones.Count; i++)
            {
                this.subZones.Add(new BasicZone(tz.subZones[i]));
            }
        }

        public void RotateShiftX(int length)
        {
            for (int i = 0; i < subZones.Count; i++)
            {
                subZones[i].RotateShiftX(length);
            }
        }

        public void AddSubZone(BasicZone zone)
        {
            subZones.Add(zone);
        }

        /// <summary>
        /// An index outside the list returns null instead of throwing.
        /// </summary>
        public BasicZone GetSubZoneByIndex(int index)
        {
            if (index < subZones.Count && index >= 0)
            {
                return subZones[index];
            }
            return null;

        }
        /// <summary>
        /// Requires at least two subzones of equal height. Widths are first brought up to the
        /// widest with DupExpand, which changes the subzones in place.
        /// </summary>
        public void ComplimentSubZones()
        {
            if (subZones.Count < 2)
            {
                throw new Exception("at least 2 subZones are needed for doing compliment");
            }

            int width = subZones[0].Width;
            int height = subZones[0].Height;
            // Initial height check:
            for (int i = 1; i < subZones.Count; i++)
            {
                if (height != subZones[i].Height)
                    throw new Exception("zone height does not match");
            }

            // find the maxWidth for every sub ZONE
            for (int i = 1; i < subZones.Count; i++)
            {
                if (width < subZones[i].Width)
                {
                    width = subZones[i].Width;
                }
            }

            // adjust width of every sub zone to be maxWidth
            for (int i = 0; i < subZones.Count; i++)
            {
                subZones[i].DupExpand(width - subZones[i].Width, 0);
            }

            ColorLine tmp;
            // do compliment
            for (int i = 0; i < height; i++)
            {
                // tmp holds the union of the subzones seen so far for this row, starting from
                // subzone 0.
                tmp = subZones[0][i]; // no AND between first and second subzone
                for (int j = 1; j < subZones.Count; j++)
                {
                    // The last subzone is filled from the inverse of the union of all earlier
                    // ones. For example, with two subzones and a first-row byte of 0xF0, the last
                    // gets 0x0F.
                    if (j == subZones.Count - 1) // the last one is treated exceptionally
                    {
                        subZones[j][i].FillLine(ColorLine.INVERT(tmp));
                    }
                    else
                    {
                        // Each middle subzone row is passed with the running union to
                        // EnsureANDResultIsZero before it joins the union.
                        ColorLine.EnsureANDResultIsZero(subZones[j][i], tmp);
                        tmp = ColorLine.OR(subZones[j][i], tmp);
                    }
                }
            }

            // checking
            for (int i = 0; i < height; i++)
            {
                // Verification step: every pair of subzones must AND to blank and the OR of all of
                // them must be 0xff in every byte; any failure throws.
                ColorLine andLine;
                for (int j = 0; j < subZones.Count; j++)
                {
                    for (int k = j + 1; k < subZones.Count; k++)
                    {
                        andLine = ColorLine.AND(subZones[j][i], subZones[k][i]);
                        if (!andLine.IsBlank())
                        {
                            throw new Exception("ComplimentSubZones() not working right: AND two subzones is not 0");
                        }
                    }
                }
                ColorLine fullLine = subZones[0][i];
                for (int j = 1; j < subZones.Count; j++)
                {
                    fullLine = ColorLine.OR(subZones[j][i], fullLine);
                }
                for (int j = 0; j < fullLine.Length; j++)
                {
                    if (fullLine[j] != 0xff)
                    {
                        throw new Exception("ComplimentSubZones() not working right: OR result is not 0xff");
                    }
                }
            }
        }


        public ColorLine GetColorLine(int index)
        {
            ColorLine line = null;
            if (index >= startPos && index <= endPos)
            {
                // Example: with startPos 10 and subzone heights 4 and 6, index 15 gives subIndex
                // 5, which is past the first subzone (5 >= 4) and becomes row 1 of the second.
                // Rows beyond the total subzone height but still within endPos return null.
                int subIndex = index - startPos; int i = 0;
                for (i = 0; i < subZones.Count; i++)
                {
                    if (subIndex < subZones[i].Height)
                    {
                        line = subZones[i][subIndex];
                        break;
                    }
                    else
                    {
                        subIndex = subIndex - subZones[i].Height;
                    }
                }
            }
            return line;
        }
    }
}

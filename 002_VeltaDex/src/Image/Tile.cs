/*
 * Represents a tile of a given width and height made of zones, each covering a span of row
 * indices. A row is built by ORing together the lines of every zone that covers it. The copy
 * constructor duplicates each zone so the copy can be shifted on its own, and RotateShiftX passes
 * the shift on to every zone.
 */
using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// Tile class.Composed by Tile zones
    /// </summary>
    public class Tile
    {
        List<TileZone> zones;
        string name;
        int width, height;
        public string Name
        {
            get
            {
                return name;
            }
        }
        public int NumberOfZones
        {
            get
            {
                return zones.Count;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
        }
        
        public Tile(string name,int width,int height)
        {
            this.width = width;
            this.height = height;
            this.name = name;
            zones = new List<TileZone>();
        }

        /// <summary>
        /// Zones are duplicated through the TileZone copy constructor, so the two tiles never share
        /// zone objects.
        /// </summary>
        public Tile(Tile tile, string name)
        {
            this.name = name;
            this.width = tile.width;
            this.height = tile.height;
 

            this.zones = new List<TileZone>(tile.NumberOfZones);
            for (int i = 0; i < tile.NumberOfZones; i++)
            {
                this.zones.Add(new TileZone(tile.zones[i]));
            }
        }

        public void RotateShiftX(int length)
        {
            for (int i = 0; i < zones.Count; i++)
            {
                zones[i].RotateShiftX(length);
            }
        }

        public void AddZone(TileZone tz)
        {
            zones.Add(tz);
        }
        /// <summary>
        /// Get tile color line of given index
        /// </summary>
        /// <param name="index">line index</param>
        /// <param name="line">out parameter will be tile color line</param>
        /// <returns>number of zone covering this index
        /// is more than 1 there could be some collision</returns>
        public int GetTileColorLine(int index,out ColorLine line)
        {
            // Rows outside 0..height-1 return 0 with a null line. Inside that range, hits counts
            // the covering zones; if none cover the row, a new line built from the tile name and
            // width is returned and hits is 1, just as for a single covering zone.
            int hits=0;
            line = null;
            if (index > -1 && index < height)
            {
                ColorLine subLine=null;
                for(int i=0;i<zones.Count;i++)
                {
                    subLine = zones[i].GetColorLine(index);
                    
                    if (subLine != null)
                    {
                        if(line==null)
                        {
                            line = subLine;
                        }
                        else
                        {
                            // Overlapping zones merge bitwise. When only one zone covers the row,
                            // its line object is returned unchanged.
                            line = ColorLine.OR(line, subLine);
                        }
                        hits++;
                    }
                }
                if (line==null)
                {
                    line = new ColorLine(name, width);
                    hits++;
                }
            }
            return hits;
        }
    }
}

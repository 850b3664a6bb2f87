/*
 * Holds an ordered list of color names and compares maps by exact content and order. When built
 * from a sequence, names are stored lowercase and duplicates are rejected. The == operator does
 * the comparing, and !=, Equals and GetHashCode all follow it, so maps with the same colors in a
 * different order are unequal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    [Serializable]
    public class ColorMap : IEnumerable<string>
    {
        private List<string> color;

        public ColorMap()
        {
            color = new List<string>();
        }

        public ColorMap(IEnumerable<string> map)
            : this()
        {
            foreach (string c in map)
            {
                // Lowercasing before the lookup makes "Red" and "red" count as duplicates. Each
                // lookup is a linear search of the colors added so far.
                if (color.IndexOf(c.ToLower()) == -1)
                {
                    color.Add(c.ToLower());
                }
                else
                {
                    throw new ArgumentException("The map has duplicate colors.  Color = " + c);
                }
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            return color.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return color.GetEnumerator();
        }

        public static bool operator ==(ColorMap left, ColorMap right)
        {
            if (Object.ReferenceEquals(left, right))
            {
                return true;
            }

            // The casts to object make these reference comparisons rather than recursive calls
            // into this operator.
            if (left == (object)null || right == (object)null)
            {
                return false;
            }

            if (left.NumberOfColors != right.NumberOfColors)
            {
                return false;
            }

            for (int i = 0; i < left.NumberOfColors; i++)
            {
                // Compares position by position with case-sensitive string equality.
                if (left.color[i] != right.color[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool operator !=(ColorMap left, ColorMap right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as ColorMap);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (string c in color)
            {
                // Folds in each color in order, so equal maps hash alike. For example, a single
                // color "a" gives 17 * 31 + hash("a"), and overflow wraps.
                hash = hash * 31 + (c == null ? 0 : c.GetHashCode());
            }
            return hash;
        }

        public int NumberOfColors
        {
            get
            {
                return color.Count;
            }
        }

        public List<string> Colors
        {
            // Returns the live list, so edits through it change this map and its hash. The setter
            // swaps in a list without lowercasing or duplicate checks.
            get { return color; }
            set { color = value; }
        }

        public string this[int index]
        {
            get
            {
                // Checks the range here so a bad index raises IndexOutOfRangeException rather than
                // the list's own exception.
                if (index < 0 || index >= NumberOfColors)
                {
                    throw new IndexOutOfRangeException();
                }

                return color[index];
            }
        }
    }
}

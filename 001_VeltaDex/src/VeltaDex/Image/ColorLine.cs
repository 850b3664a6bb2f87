using System;

namespace VeltaDex.Image
{
    /// <summary>
    /// One colour channel of one image line, held as bytes. Pixel 0 sits in the top bits of byte
    /// 0, and every shift and rotation counts in bits.
    /// </summary>
    public class ColorLine
    {
        private string colorName;
        private byte[] lineData;

        public ColorLine(string color)
            : this(color, 0L)
        {
        }

        public ColorLine(string color, long length)
        {
            colorName = color;
            lineData = new byte[length];
        }

        /// <summary>
        /// Copies the array, so the caller may reuse its buffer; null gives an empty line.
        /// </summary>
        public ColorLine(string color, byte[] data)
        {
            colorName = color;
            lineData = data == null ? new byte[0] : (byte[])data.Clone();
        }

        public ColorLine(ColorLine other)
            : this(other.colorName, other.lineData)
        {
        }

        public string ColorName
        {
            get { return colorName; }
        }

        public byte[] LineData
        {
            get { return lineData; }
        }

        public int Length
        {
            get { return lineData.Length; }
        }

        public byte this[int index]
        {
            get { return lineData[index]; }
        }

        public ColorLine Clone()
        {
            return new ColorLine(this);
        }

        public void FillLine(ColorLine source)
        {
            lineData = (byte[])source.lineData.Clone();
        }

        public void BlankLineData()
        {
            Array.Clear(lineData, 0, lineData.Length);
        }

        public bool IsBlank()
        {
            return VeltaDex.Head.Helper.IsArrayBlank(lineData);
        }

        public void ResizeLine(int bytes)
        {
            Array.Resize(ref lineData, bytes);
        }

        /// <summary>
        /// Overwrites count bytes from offset with the first bytes of source (zeros where source is
        /// shorter), growing this line when it ends before offset + count.
        /// </summary>
        public void InsertLine(ColorLine source, int offset, int count)
        {
            if (lineData.Length < offset + count)
            {
                ResizeLine(offset + count);
            }
            int copied = Math.Min(count, source.Length);
            Array.Copy(source.lineData, 0, lineData, offset, copied);
            Array.Clear(lineData, offset + copied, count - copied);
        }

        public ColorLine GetLineFragment(int offset, int length)
        {
            ColorLine fragment = new ColorLine(colorName, length);
            int copied = Math.Max(0, Math.Min(length, lineData.Length - offset));
            Array.Copy(lineData, offset, fragment.lineData, 0, copied);
            return fragment;
        }

        /// <summary>
        /// ANDs the mask into this line over their common length; a null mask changes nothing.
        /// </summary>
        public void MaskWith(ColorLine mask)
        {
            if (mask != null)
            {
                int common = Math.Min(lineData.Length, mask.Length);
                for (int i = 0; i < common; i++)
                {
                    lineData[i] &= mask.lineData[i];
                }
            }
        }

        /// <summary>
        /// Moves the content toward later pixels, zeros in front. The line grows just enough to
        /// keep every set bit.
        /// </summary>
        public void ShiftRight(int bits)
        {
            if (bits < 0)
            {
                ShiftLeft(-bits);
                return;
            }
            int newLength = lineData.Length;
            int last = Array.FindLastIndex(lineData, b => b != 0);
            if (last >= 0)
            {
                int lastBit = last * 8 + 7;
                while ((lineData[last] & (0x80 >> (lastBit - last * 8))) == 0)
                {
                    lastBit--;
                }
                newLength = Math.Max(newLength, (lastBit + bits) / 8 + 1);
            }
            lineData = Shifted(lineData, bits, newLength);
        }

        public void ShiftLeft(int bits)
        {
            if (bits < 0)
            {
                ShiftRight(-bits);
                return;
            }
            lineData = Shifted(lineData, -bits, lineData.Length);
        }

        public void ShiftLeftRotate(int bits)
        {
            lineData = RotateShift(this, -bits).lineData;
        }

        /// <summary>
        /// A copy rotated by bits, to the right when positive; bits leaving one end come in at the
        /// other.
        /// </summary>
        public static ColorLine RotateShift(ColorLine line, int bits)
        {
            ColorLine result = new ColorLine(line.colorName, line.Length);
            long totalBits = line.Length * 8L;
            if (totalBits > 0)
            {
                long right = ((bits % totalBits) + totalBits) % totalBits;
                byte[] forward = Shifted(line.lineData, right, line.Length);
                byte[] wrapped = Shifted(line.lineData, right - totalBits, line.Length);
                for (int i = 0; i < result.Length; i++)
                {
                    result.lineData[i] = (byte)(forward[i] | wrapped[i]);
                }
            }
            return result;
        }

        public static ColorLine OR(ColorLine a, ColorLine b)
        {
            return Combine(a, b, (x, y) => x | y);
        }

        public static ColorLine AND(ColorLine a, ColorLine b)
        {
            return Combine(a, b, (x, y) => x & y);
        }

        public static ColorLine XOR(ColorLine a, ColorLine b)
        {
            return Combine(a, b, (x, y) => x ^ y);
        }

        public static ColorLine INVERT(ColorLine a)
        {
            ColorLine result = new ColorLine(a);
            for (int i = 0; i < result.Length; i++)
            {
                result.lineData[i] = (byte)~result.lineData[i];
            }
            return result;
        }

        /// <summary>
        /// The line mirrored in X: last byte first, and the bits of each byte in reverse order.
        /// </summary>
        public static ColorLine Reverse(ColorLine a)
        {
            ColorLine result = new ColorLine(a.colorName, a.Length);
            for (int i = 0; i < a.Length; i++)
            {
                int value = a.lineData[i], mirrored = 0;
                for (int bit = 0; bit < 8; bit++)
                {
                    mirrored = (mirrored << 1) | ((value >> bit) & 1);
                }
                result.lineData[a.Length - 1 - i] = (byte)mirrored;
            }
            return result;
        }

        /// <summary>
        /// The line made bytes longer by repeating its own bytes from the start.
        /// </summary>
        public static ColorLine DupExpand(ColorLine line, int bytes)
        {
            ColorLine result = new ColorLine(line.colorName, line.Length + bytes);
            for (int i = 0; line.Length > 0 && i < result.Length; i++)
            {
                result.lineData[i] = line.lineData[i % line.Length];
            }
            return result;
        }

        /// <summary>
        /// Clears in a every bit that is set in b, so that a AND b is zero.
        /// </summary>
        public static void EnsureANDResultIsZero(ColorLine a, ColorLine b)
        {
            int common = Math.Min(a.Length, b.Length);
            for (int i = 0; i < common; i++)
            {
                a.lineData[i] &= (byte)~b.lineData[i];
            }
        }

        private static ColorLine Combine(ColorLine a, ColorLine b, Func<int, int, int> op)
        {
            ColorLine result = new ColorLine(a.colorName, Math.Max(a.Length, b.Length));
            for (int i = 0; i < result.Length; i++)
            {
                int x = i < a.Length ? a.lineData[i] : 0;
                int y = i < b.Length ? b.lineData[i] : 0;
                result.lineData[i] = (byte)op(x, y);
            }
            return result;
        }

        /// <summary>
        /// A copy of source, newLength bytes long, in which bit i of source lands on bit i + bits
        /// (MSB first); bits falling outside are dropped.
        /// </summary>
        private static byte[] Shifted(byte[] source, long bits, int newLength)
        {
            byte[] result = new byte[newLength];
            for (int i = 0; i < newLength; i++)
            {
                long bitPos = i * 8L - bits;
                long index = bitPos >> 3;
                int offset = (int)(bitPos & 7);
                int high = index >= 0 && index < source.Length ? source[index] : 0;
                int low = index + 1 >= 0 && index + 1 < source.Length ? source[index + 1] : 0;
                result[i] = (byte)((((high << 8) | low) << offset) >> 8);
            }
            return result;
        }
    }
}

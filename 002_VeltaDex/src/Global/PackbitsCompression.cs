/*
 * Encodes and decodes PackBits data between caller-owned arrays, and both return the number of
 * bytes written from the given offset. Encode looks for runs of at least three equal bytes and
 * writes each one as a repeat pair. The bytes between runs go out through WriteLiterals in blocks
 * of up to 128. Decode stops at the end of the source or after dstLength bytes, whichever comes
 * first.
 */
using System;

namespace VeltaDex.Global
{
    /// <summary>
    /// PackBits run-length coding: a count byte n of 0..127 is followed by n + 1 literal bytes,
    /// -1..-127 repeats the next byte 1 - n times, and -128 is skipped. Encoded data is at most
    /// n + n / 128 + 1 bytes long.
    /// </summary>
    public static class PackbitsCompression
    {
        /// <summary>
        /// dst must have room for the encoded length from dstOffset; no length is checked.
        /// </summary>
        public static int Encode(byte[] dst, int dstOffset, byte[] src, int srcLength)
        {
            int output = dstOffset;
            int literalStart = 0;
            int i = 0;
            while (i < srcLength)
            {
                int run = 1;
                while (i + run < srcLength && run < 128 && src[i + run] == src[i])
                {
                    run++;
                }
                // A run of two stays literal. E.g. AAAB gives 0xFE 'A', then 0x00 'B'.
                if (run >= 3)
                {
                    output = WriteLiterals(dst, output, src, literalStart, i);
                    dst[output++] = (byte)(1 - run);
                    dst[output++] = src[i];
                    i += run;
                    literalStart = i;
                }
                else
                {
                    i += run;
                }
            }
            output = WriteLiterals(dst, output, src, literalStart, srcLength);
            return output - dstOffset;
        }

        public static int Decode(byte[] dst, int dstOffset, int dstLength, byte[] src, int srcLength)
        {
            int output = dstOffset;
            int end = dstOffset + dstLength;
            int i = 0;
            while (i < srcLength && output < end)
            {
                int count = (sbyte)src[i++];
                if (count >= 0)
                {
                    // The copy is clamped to the source and room left, but i still moves by the
                    // full count, so cut-off input ends the loop.
                    int copied = Math.Min(Math.Min(count + 1, srcLength - i), end - output);
                    Array.Copy(src, i, dst, output, copied);
                    output += copied;
                    i += count + 1;
                }
                else if (count != -128 && i < srcLength)
                {
                    // E.g. count byte 0xFD is -3, giving 4 copies of the next byte, cut to the
                    // room left.
                    for (int repeat = Math.Min(1 - count, end - output); repeat > 0; repeat--)
                    {
                        dst[output++] = src[i];
                    }
                    i++;
                }
            }
            return output - dstOffset;
        }

        private static int WriteLiterals(byte[] dst, int output, byte[] src, int start, int end)
        {
            while (start < end)
            {
                int count = Math.Min(128, end - start);
                dst[output++] = (byte)(count - 1);
                Array.Copy(src, start, dst, output, count);
                output += count;
                start += count;
            }
            return output;
        }
    }
}

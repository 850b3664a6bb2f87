/*
 * Wraps another line source and replaces each pixel with a wider code from a lookup table. Open
 * copies the source's metadata and multiplies its byte width and bits per pixel by the factor.
 * Both read methods pass the source's line through Upscale, which rebuilds every colour channel
 * and hands back a new ImageLine in place of the source's.
 */
namespace VeltaDex.Image
{
    /// <summary>
    /// Widens every pixel of a source: a pixel of value v becomes valueTable[v] at factor times
    /// the source's bits per pixel, so each line is factor times as many bytes. The line count
    /// stays the source's.
    /// </summary>
    public class UpscaleImageLineSource : ImageLineSource
    {
        protected ImageLineSource lineSource;
        protected int factor;
        protected byte[] valueTable;

        public UpscaleImageLineSource(ImageLineSource source, int factor, byte[] valueTable)
        {
            this.lineSource = source;
            this.factor = factor;
            this.valueTable = valueTable;
        }

        public override void Dispose()
        {
            lineSource.Dispose();
            opened = false;
        }

        public override bool Open()
        {
            if (lineSource.Open())
            {
                CopyMetadata(lineSource);
                hBytes *= factor;
                bpp *= factor;
                opened = true;
            }
            return opened;
        }

        public override bool ReadNextLine(out ImageLine imageLine)
        {
            return Upscale(lineSource.ReadNextLine(out imageLine), ref imageLine);
        }

        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            return Upscale(lineSource.ReadLine(lineNumber, out imageLine), ref imageLine);
        }

        private bool Upscale(bool read, ref ImageLine imageLine)
        {
            if (read)
            {
                int sourceBits = lineSource.BitsPerPixel;
                int targetBits = sourceBits * factor;
                byte[][] lines = new byte[imageLine.LineData.Count][];
                for (int color = 0; color < lines.Length; color++)
                {
                    byte[] data = imageLine[color].LineData;
                    lines[color] = new byte[data.Length * factor];
                    // A channel holds bytes * 8 / sourceBits pixels; e.g. 3 bytes at 2 bits give
                    // 12 pixels.
                    for (int pixel = 0; pixel < data.Length * 8 / sourceBits; pixel++)
                    {
                        int bit = pixel * sourceBits;
                        // Reads pixels MSB first: at 2 bits, pixel 1 starts at bit 2 and is
                        // shifted right by 4, then masked with 3.
                        int value = (data[bit / 8] >> (8 - sourceBits - bit % 8)) & ((1 << sourceBits) - 1);
                        bit = pixel * targetBits;
                        // With factor 2 and 2 source bits, targetBits is 4, so pixel 1 lands at
                        // bit 4 and its table entry fills the low nibble of byte 0. The table
                        // needs an entry for every source value, each fitting in targetBits.
                        lines[color][bit / 8] |= (byte)(valueTable[value] << (8 - targetBits - bit % 8));
                    }
                }
                ImageLine upscaled = new ImageLine();
                upscaled.FillLine(imageLine.ImageName, imageLine.LineNumber, imageLine.LineColorMap, ref lines);
                imageLine = upscaled;
            }
            // A failed read returns false and leaves imageLine as the source gave it.
            return read;
        }
    }
}

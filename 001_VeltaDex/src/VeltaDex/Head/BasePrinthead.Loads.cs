using System;

namespace VeltaDex.Head
{
    public abstract partial class BasePrinthead
    {
        protected virtual void MakeHeadLoadChunk1Bpp(byte[] imageData)
        {
            MakeHeadLoadChunk(imageData, 1);
        }

        protected virtual void MakeHeadLoadChunk2Bpp(byte[] imageData)
        {
            MakeHeadLoadChunk(imageData, 2);
        }

        protected virtual void MakeHeadLoadChunk4Bpp(byte[] imageData)
        {
            MakeHeadLoadChunk(imageData, 4);
        }

        /// <summary>
        /// The chunk holds bpp bytes for each nozzle in turn. One load is made per pixel column,
        /// holding every nozzle's pixel at that column, nozzle 0 in the top bits of byte 0.
        /// </summary>
        private void MakeHeadLoadChunk(byte[] imageData, int pixelBits)
        {
            int nozzles = imageData.Length / bpp;
            int pixels = bpp * 8 / pixelBits;
            int pixelMask = (1 << pixelBits) - 1;
            int perByte = 8 / pixelBits;
            for (int pixel = 0; pixel < pixels; pixel++)
            {
                HeadLoad load = new HeadLoad(bytesPerLoad);
                int bit = pixel * pixelBits;
                int shiftIn = 8 - pixelBits - bit % 8;
                for (int nozzle = 0; nozzle < nozzles; nozzle++)
                {
                    int value = (imageData[nozzle * bpp + bit / 8] >> shiftIn) & pixelMask;
                    int shiftOut = 8 - pixelBits - (nozzle % perByte) * pixelBits;
                    load[nozzle / perByte] |= (byte)(value << shiftOut);
                }
                swath.Add(load);
            }
        }
    }
}

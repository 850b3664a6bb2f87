/*
 * Describes a 304-nozzle printhead that uses one bit per nozzle, built on BasePrinthead. The
 * constructor fixes its geometry and then runs InitHeadProperties. ComputeNozzleMapPixel turns
 * each nozzle's forward and reverse physical positions into pixel coordinates and records the X
 * extents. BuildSwathHeader packs a four-byte swath header. The fire interval is state shared by
 * both methods: ComputeNozzleMapPixel derives it from hDPI and BuildSwathHeader reads it, so it
 * stays zero until ComputeNozzleMapPixel has run.
 */
using System;
using VeltaDex.Image;
using VeltaDex.Properties;
using System.Collections.Generic;
using VeltaDex.Global;

namespace VeltaDex.Head
{
	public abstract class BaseSpectraMPrinthead : BasePrinthead
	{
		protected int fireStartCount;
		protected int fireInterval;
		
        public BaseSpectraMPrinthead(int address, string name, string color, DatumLocation headDatum, double angle)
			: base(address, name, color, headDatum, angle)
		{
			this.nozzleCount = 304;
            this.nozzlePitch = 0.005555555555555556;
			this.headerSize = 4;
			this.bpp = 1;
			// The 304 nozzles at one bit each pack into 304 / 8 = 38 bytes per load.
			this.bytesPerLoad = nozzleCount / 8;
			this.fireStartCount 	= 6;

            // Called last, so every value above is already in place when it runs.
            InitHeadProperties();
		}

        /// <summary>
        /// This function overrides the base function within BasePrintehad to create the nozzle 
        /// order for the spectrum M.
        /// </summary>
        protected override void InitNozzleLoadOrder()
        {
            // Gives every nozzle a load sequence equal to its own index, so the direction of the
            // loop has no effect; the bound 303 assumes the 304 nozzles set in the constructor.
            for (int i = 303; i >= 0; i--)
            {
                nozzleList[i].LoadSequence = i;
            }
        }

        /// <summary>
        /// This function converts the nozzle data that is stored in 
        /// thousandths of an inch to nozzle positions that are thousandths
        /// of a pixel. This is so we can have a fixed load size to the
        /// header that has already been calculated.
        /// </summary>

        protected override void ComputeNozzleMapPixel()
        {
            
            // The extremes start at opposite ends of the int range, so the first nozzle sets both
            // the minimum and the maximum.
            maxXPixel = Int32.MinValue;
            maxXPixelReverse = Int32.MinValue;
            minXPixel = Int32.MaxValue;
            minXPixelReverse = Int32.MaxValue;

            // Encoder steps between fires, rounded; at 360 dpi, 25400 / 360 = 70.56 gives 71.
            fireInterval = 
                (int)Math.Round(EncoderStepsPerInch / hDPI);

            for (int i = 0; i < nozzleCount; i++)
            {
                // X is counted in whole fire intervals rather than hDPI pixels; for example, 0.5 ×
                // 25400 / 71 = 178.9 rounds to 179, where 0.5 × 360 would give 180.
                double x = nozzleList[i].XPhysical * EncoderStepsPerInch / fireInterval;
                double y = nozzleList[i].YPhysical * vDPI;

                double xr = nozzleList[i].XPhysicalReverse * EncoderStepsPerInch / fireInterval;
                double yr = nozzleList[i].YPhysicalReverse * vDPI;

                nozzleList[i].XPixel = (int)Math.Round(x);
                nozzleList[i].YPixel = (int)Math.Round(y);

                nozzleList[i].XPixelReverse = (int)Math.Round(xr);
                nozzleList[i].YPixelReverse = (int)Math.Round(yr);

                if (nozzleList[i].XPixel > maxXPixel)
                {
                    maxXPixel = nozzleList[i].XPixel;
                }

                if (nozzleList[i].XPixel < minXPixel)
                {
                    minXPixel = nozzleList[i].XPixel;
                }

                if (nozzleList[i].XPixelReverse > maxXPixelReverse)
                {
                    maxXPixelReverse = nozzleList[i].XPixelReverse;
                }

                if (nozzleList[i].XPixelReverse < minXPixelReverse)
                {
                    minXPixelReverse = nozzleList[i].XPixelReverse;
                }
            }
        }
		
        /// <summary>
        /// Four bytes, matching headerSize: the fire-byte count as a little-endian pair (38 gives
        /// 0x26, 0x00), then fireInterval and fireStartCount, each cut to its low byte.
        /// </summary>
        protected override void BuildSwathHeader()
        {
            int fireBytesPerHead = nozzleCount * bpp / 8;
            swath.Header = new List<byte>();

            swath.Header.Add((byte)(fireBytesPerHead & 0xFF));
            swath.Header.Add((byte)((fireBytesPerHead >> 8) & 0xFF));
            swath.Header.Add((byte)fireInterval);
            swath.Header.Add((byte)fireStartCount);
        }

        /// <summary>
        /// Public and writable; ComputeNozzleMapPixel reads it on every call, so changing it alters
        /// later fire intervals and X pixels.
        /// </summary>
        public static int EncoderStepsPerInch = 25400;
	}
}

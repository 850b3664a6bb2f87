/*
 * Builds on/off bit masks for a print head, one ColorLine per nozzle, so that the band of nozzles
 * left active moves up and down along the line. GetWaveMask fixes the nozzle count and how pixels
 * are packed into bytes, then calls SetWaveMask. SetWaveMask sizes the wave and fills a table that
 * gives the first active nozzle at each position along the wave. It then turns that table into one
 * mask line per nozzle. The Ramp type skips the table logic and writes density-graded lines
 * directly. Each SetWaveMask call rebuilds the table and the mask lines it writes.
 */
using System;
using CppTypes;

namespace VeltaDex.Image
{
    public class StitchWaveMask
    {
        public enum MaskType
        {
            None, SineWave, Sawtooth, Random, PerturbedSineWave, Ramp
        }

        /// <summary>
        /// One mask line per nozzle, indexed by nozzle number; for None the entries stay null
        /// because SetWaveMask returns before filling them.
        /// </summary>
        private ColorLine[] waveMask;
        private MaskType maskType;
        /// <summary>
        /// For each position along the wave, the lowest-numbered active nozzle; the active band
        /// runs from there for activeHeadHeight nozzles. Ramp reuses this array as a 0/1 marker
        /// table.
        /// </summary>
        private int[] topActiveNozzleTable;

        private int waveLength, waveHeight, activeHeadHeight, nozzleCount, pixelsPerByte;
        /// <summary>
        /// Bit group that selects each pixel inside a byte, leftmost pixel in the high bits;
        /// indexed by position modulo pixelsPerByte.
        /// </summary>
        byte[] pixels;

        private StitchWaveMask()
        {
        }
        
        /// <summary>
        /// Case-insensitive lookup where "Sine" maps to SineWave and "PerturbedSine" to
        /// PerturbedSineWave; any unrecognized name falls back to None.
        /// </summary>
        public static MaskType GetMaskTypeFromString(string type)
        {
            if (string.Compare(type, "None", true) == 0)
            {
                return MaskType.None;
            }
            if (string.Compare(type, "Sine", true) == 0)
            {
                return MaskType.SineWave;
            }
            if (string.Compare(type, "Sawtooth", true) == 0)
            {
                return MaskType.Sawtooth;
            }
            if (string.Compare(type, "Random", true) == 0)
            {
                return MaskType.Random;
            }
            if (string.Compare(type, "PerturbedSine", true) == 0)
            {
                return MaskType.PerturbedSineWave;
            }
            if (string.Compare(type, "Ramp", true) == 0)
            {
                return MaskType.Ramp;
            }

            return MaskType.None;
        }

        /// <summary>
        /// Shortcut that gives a None mask of zero length, so no mask lines are built.
        /// </summary>
        public static StitchWaveMask GetWaveMask(int nozzleCount, int bpp)
        {
            return GetWaveMask(nozzleCount, bpp, MaskType.None, 0, 0);
        }

        public static StitchWaveMask GetWaveMask(int nozzleCount, int bpp, MaskType type, int height, int length)
        {
            StitchWaveMask waveMask = new StitchWaveMask();
            waveMask.nozzleCount = nozzleCount;
            // bpp is expected to divide 8: bpp 1 gives 8 pixels per byte, 2 gives 4, 4 gives 2 and
            // 8 gives 1.
            waveMask.pixelsPerByte = 8 / bpp;

            switch (waveMask.pixelsPerByte)
            {
                default:
                    //  MPP = 8
                    if (waveMask.pixelsPerByte == 8)
                    {
                        waveMask.pixels = new byte[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
                    }
                    break;
                case 4:
                    waveMask.pixels = new byte[] { 0xC0, 0x30, 0x0C, 0x03 };
                    break;
                case 2:
                    waveMask.pixels = new byte[] { 0xF0, 0x0F };
                    break;
                //  MPP = 1
                case 1:
                    waveMask.pixels = new byte[] { 0xFF };
                    break;
            }

            waveMask.waveMask = new ColorLine[nozzleCount];
            waveMask.SetWaveMask(type, height, length);
            return waveMask;
        }


        public int WaveHeight
        {
            get
            {
                return waveHeight;
            }
        }

        public int WaveLength
        {
            get
            {
                return waveLength;
            }
        }

        public int ActiveHeadHeight
        {
            get
            {
                return activeHeadHeight;
            }
        }

        public ColorLine[] WaveMasks
        {
            get
            {
                return waveMask;
            }
        }

        public MaskType Type
        {
            get
            {
                return maskType;
            }
        }


        public void SetWaveMask(MaskType type, int height, int length)
        {
            // The length is rounded up to whole bytes: with 8 pixels per byte a requested length
            // of 10 becomes 16.
            waveLength = length;
            //  make sure the wave length is byte aligned
            if (waveLength % pixelsPerByte != 0)
            {
                waveLength += pixelsPerByte - (waveLength % pixelsPerByte);
            }

            topActiveNozzleTable = new int[waveLength];

            waveHeight = height;
            // The band shifts by up to waveHeight nozzles: 10 nozzles with height 4 give a
            // 6-nozzle band that can start anywhere from nozzle 0 to nozzle 4.
            activeHeadHeight = nozzleCount - waveHeight;
            maskType = type;

            // Ramp fills the mask lines itself and does not use the per-position table path below.
            if (type == MaskType.Ramp)
            {
                CreateRampMaskLines();
                return;
            }
            
            switch (type)
            {
                case MaskType.SineWave:
                    InitTopActiveNozzleTableSineWave();
                    break;
                case MaskType.Sawtooth:
                    InitTopActiveNozzleTableSawtooth();
                    break;
                case MaskType.Random:
                    InitTopActiveNozzleTableRandom();
                    break;
                case MaskType.PerturbedSineWave:
                    InitTopActiveNozzleTablePerturbedSine();
                    break;
                //  a none mask is a straight mask
                case MaskType.None:
                    return;
            }

            // Every nozzle's line is derived from the shared table, so the table has to be filled
            // first.
            for (int nz = 0; nz < nozzleCount; nz++)
            {
                waveMask[nz] = CreateMaskLine(nz);
            }
        }

        private void InitTopActiveNozzleTableSineWave()
        {
            double val;
            double arg;
            for (int index = 0; index < waveLength; index++)
            {
                arg = (double)index / (double)waveLength * 2 * Math.PI;
                val = Math.Sin(arg) * (waveHeight / 2.0);
                // Shifts the sine from -h/2..h/2 up to 0..h and rounds. With length 8 and height
                // 4, position 0 gives 2, position 2 gives 4 and position 6 gives 0.
                topActiveNozzleTable[index] = (int)(val + waveHeight / 2.0 + 0.5);
            }
        }

        private void InitTopActiveNozzleTableRandom()
        {
            topActiveNozzleTable[0] = 3;
            // The fixed seed produces the same table on every call.
            Random random = new Random(1);
            for (int index = 0; index < waveLength; index++)
            {
                topActiveNozzleTable[index] = random.Next(waveHeight);
            }
        }

        private void InitTopActiveNozzleTableSawtooth()
        {
            //  populate the nozzle table
            int val = 0;
            // Positions 0 to 3 get 0, and after that each value is held for three positions. The
            // value can reach waveHeight before it drops back to 0.
            int sample = 3;
            for (int index = 0; index < waveLength; index++)
            {
                topActiveNozzleTable[index] = val;
                //  increment val every third position
                if ((index % sample) == 0 && index != 0)
                {
                    val++;
                }
                if (val > waveHeight)
                {
                    val = 0;
                }
            }
        }

        private void InitTopActiveNozzleTablePerturbedSine()
        {
            int nozzle, randVal;
            int randMax = 2;
            // Reusing the same fixed seed makes the perturbation repeatable.
            Random rand = new Random(1);
            double val;
            double arg;
            for (int index = 0; index < waveLength; index++)
            {
                arg = (double)index / (double)waveLength * 2 * Math.PI;
                val = Math.Sin(arg) * (waveHeight / 2.0);
                nozzle = (int)(val + waveHeight / 2.0 + 0.5);
                randVal = rand.Next(randMax + 1);
                // Adds -2, 0 or +2 to the sine value, kept within top nozzles 0..waveHeight.
                randVal = randVal * 2 - randMax;

                topActiveNozzleTable[index] = Math.Max(0, Math.Min(waveHeight, nozzle + randVal));
            }
        }

        private ColorLine CreateMaskLine(int nozzleNumber)
        {
            ColorLine mask;
            // A nozzle is on where topNozzle <= nozzle <= topNozzle + activeHeadHeight - 1. For
            // example, with top 2 and a band of 6, nozzles 2 through 7 are set.
            byte[] maskBytes = new Byte[waveLength / pixelsPerByte];

            for (int index = 0; index < waveLength; index++)
            {
                int topNozzle = topActiveNozzleTable[index];
                int bottomNozzle = topNozzle + activeHeadHeight - 1;
                //  if the nozzle is going to be active, set the bit; inactive nozzles keep it clear
                if ((nozzleNumber >= topNozzle) && (nozzleNumber <= bottomNozzle))
                {
                    // Adding acts as OR here because each position adds its own distinct bit group
                    // to its byte exactly once.
                    maskBytes[index / pixelsPerByte] += pixels[index % pixelsPerByte];
                }
            }

            mask = new ColorLine("none", maskBytes);
            return mask;
        }

        private void CreateRampMaskLines()
        {
            // Step wh marks about sel = 10 + wh * 90 / waveHeight positions, spaced evenly across
            // the length. With waveHeight 3 this gives roughly 10, 40 and 70 positions.
            double startStep = 90.0 / waveHeight;
            double step;
            double sel;
            byte[] setMask = new byte[waveLength / pixelsPerByte];
            byte[] clearMask = new byte[waveLength / pixelsPerByte];

            int wh;
            // The generator is unseeded, so ramp masks differ from run to run.
            Random random = new Random();
            
            for (wh = 0; wh < waveHeight; wh++)
            {
                sel = 10 + wh * startStep;
                step = (double)waveLength / sel;

                Array.Clear(setMask, 0, setMask.Length);
                Array.Clear(clearMask, 0, clearMask.Length);
                // The nozzle table is cleared and used as a scratch marker array for this step.
                Array.Clear(topActiveNozzleTable, 0, waveLength);

                double rand;
                rand = random.NextDouble() * step;
                for (; rand < waveLength; rand += step)
                {
                    // Marks land step apart, starting at a random offset inside the first step.
                    topActiveNozzleTable[(int)rand] = 1;
                }

                for (int maskIndex = 0; maskIndex < waveLength; maskIndex++)
                {
                    if (topActiveNozzleTable[maskIndex] > 0)
                    {
                        setMask[maskIndex / pixelsPerByte] += pixels[maskIndex % pixelsPerByte];
                    }
                    else
                    {
                        clearMask[maskIndex / pixelsPerByte] += pixels[maskIndex % pixelsPerByte];
                    }
                }
                //  store the ramp masks for the top and bottom nozzles of this step
                waveMask[wh] = new ColorLine("none", setMask);
                // Nozzle wh gets the marked positions and nozzle activeHeadHeight + wh gets the
                // unmarked ones, so each pair covers every position exactly once.
                waveMask[activeHeadHeight + wh] = new ColorLine("none", clearMask);
            }
            // After the ramp steps, setMask is reused as a fully-on line.
            for (int index = 0; index < setMask.Length; index++)
            {
                setMask[index] = 0xff;
            }

            // Nozzles from waveHeight up to activeHeadHeight - 1 get the fully-on line.
            for (; wh < activeHeadHeight; wh++)
            {
                waveMask[wh] = new ColorLine("none", setMask);
            }

        }
    }
}

/*
 * Models one 192-nozzle printhead. It gathers one color line per nozzle from a fill source and
 * builds the byte header that precedes its swath loads, caching the header between calls. The
 * FireInterval, FireStartCount and LoadHeaderWithWaveform setters (on a changed value) and
 * LoadWaveform (on every call) mark the header stale. GetHeadSwathHeader then rebuilds it through
 * BuildSwathHeader only when stale. GenerateWaveform is a static helper that returns a 2048-entry
 * table.
 */
using System;
using System.Collections.Generic;
using VeltaDex;
using VeltaDex.Global;
using VeltaDex.Head;
using VeltaDex.Image;

namespace Lanrilor
{
    public class RicohPrinthead : BasePrinthead
    {
        /*
         * FireInterval: number of encoder per fire
         * FireStartCount: Initial value in the Fire Timer
         * 
         * printCarriageSpeed:  inches/sec for the carriage
         * 
         * FireInterval * HeadClock / PrintHead.ENCODER_COUNT_PER_INCH = ClockPerInch
         * 
         * HeadClock / ClockPerInch = PrintCarriageSpeed
         * 
         * FireInterval * HeadClock / PrintHead.ENCODER_COUNT_PER_INCH / PrintCarriageSpeed = InchesPerFire
         * 
         */

        private ushort fireInterval;
        private ushort fireStartCount;
        private ushort[] waveForm;
        private bool loadHeaderWithWaveform;
        private bool needRebuildHeader;
        private int canAddress;
        private string colorToUse;

        public RicohPrinthead(int address, string name, string color, VeltaDex.Head.DatumLocation headDatum, double angle, int canAddress)
            : base(address, name, color, headDatum, angle, 2)
        {
            // The nozzle geometry is assigned before InitHeadProperties runs. The fireInterval and
            // fireStartCount values are initial ones that Carriage.SetDPI replaces when called.
            this.nozzleCount = 192;
            this.nozzlePitch = (1.0 / 150.0);
            this.InitHeadProperties();
            this.fireInterval = 4;
            this.fireStartCount = 1;
            this.canAddress = canAddress;
            // Starts stale, so the first GetHeadSwathHeader call builds the header.
            this.needRebuildHeader = true;
            this.colorToUse = color;
        }
        public int CANAddress
        {
           get  { return this.canAddress; }
        }
        public override void SetHeadProperties(double horizontalDPI, double verticalDPI)
        {
            base.SetHeadProperties(horizontalDPI, verticalDPI, 2);
        }
        /// <summary>
        /// Layout: 0x05, the address byte, the flags, then fireInterval and fireStartCount, each as
        /// 16-bit little-endian. The flags always include 0x10, add 0x02 for reversed loads and add
        /// 0x20 when the waveform follows; a reversed load with waveform therefore gives 0x32.
        /// </summary>
        protected override void BuildSwathHeader()
        {
            this.Loads.Header = new List<byte>();
            
            byte flags = 0x00; 
            if (this.Loads.Reversed)
            {
                flags += 0x02;
            }
	        flags += 0x10;
	        flags += (byte)(this.loadHeaderWithWaveform? 0x20: 0x00);

            this.Loads.Header.Add(0x05);
            this.Loads.Header.Add((byte)this.address);
            this.Loads.Header.Add(flags);
            this.Loads.Header.Add((byte)(this.fireInterval & 0xFF));
            this.Loads.Header.Add((byte)((this.fireInterval & 0xFF00) >> 8));
            this.Loads.Header.Add((byte)(this.fireStartCount & 0xFF));
            this.Loads.Header.Add((byte)((this.fireStartCount & 0xFF00) >> 8));

            if (this.loadHeaderWithWaveform)
            {
                // Requires LoadWaveform to have set waveForm. Entries go in chunks of up to 127,
                // each led by a count byte and the address: 0xFE for a full chunk, otherwise twice
                // the remaining entries. For 2048 entries that makes 16 full chunks, then one
                // chunk of 16 entries led by 32.
                for (int k = 0; k < this.waveForm.Length; k++)
                {
                    if (k % 127 == 0)
                    {
                        if (k + 127 < this.waveForm.Length)
                        {
                            this.Loads.Header.Add(0xFE);
                        }
                        else
                        {
                            this.Loads.Header.Add((byte)(2 * (this.waveForm.Length - k)));
                        }
                        this.Loads.Header.Add((byte)this.address);
                    }
                    this.Loads.Header.Add((byte)(this.waveForm[k] & 0x00FF));
                    this.Loads.Header.Add((byte)((this.waveForm[k] & 0xFF00) >> 8));
                }
            }
        }

        public override List<byte> GetHeadSwathHeader()
        {
            // The cached header is reused until FireInterval, FireStartCount,
            // LoadHeaderWithWaveform or the waveform changes; only those mark it for rebuild.
            if (this.needRebuildHeader)
            {
                this.BuildSwathHeader();
                this.needRebuildHeader = false;
            }    
            return this.Loads.Header;
        }
        public void LoadWaveform(ushort[] waveform)
        {
            // Stores a copy, so later changes to the caller's array do not alter the header.
            this.waveForm = (ushort[])waveform.Clone();
            this.needRebuildHeader = true;
        }
        public void FillDataLines(IHeadFillSource source)
        {
            // Rebuilt on each call with one line per nozzle, in nozzleList order, from that
            // nozzle's YPixel row in colorToUse. A line is masked only when both the line and the
            // mask exist. A missing mask leaves the line unmasked, and a missing line is replaced
            // by a new ColorLine, so each nozzle still gets an entry.
            this.lines.Clear();
            
            ColorLine line, maskLine;
            for (int k = 0; k < this.nozzleCount; k++)
            {
                line = source.GetColorLine(this.nozzleList[k].YPixel, colorToUse);
                maskLine = source.GetMaskColorLine(this.nozzleList[k].YPixel, colorToUse);
                if (line != null && maskLine != null)
                {
                    line.MaskWith(maskLine);
                }
                else if (line == null)
                {
                    line = new ColorLine(colorToUse, 1);
                }
                this.lines.Add(line);
            }
        }
        public bool LoadHeaderWithWaveform
        {
            get { return this.loadHeaderWithWaveform; }
            set 
            {
                if (value != this.loadHeaderWithWaveform)
                {
                    this.loadHeaderWithWaveform = value;
                    this.needRebuildHeader = true;
                }
            }
        }
        /// <summary>
        /// The low 10 bits hold 1020 * |sin(2πk/500)|. Bits 10-13 hold a level that starts at 15,
        /// becomes 14, 12, 8 and 0 at k = 400, 800, 1200 and 1600, and returns to 15 at k = 2000.
        /// Bit 15 is set from k = 1700 on. Example: k = 125 gives (15 &lt;&lt; 10) + 1020 = 16380.
        /// </summary>
        public static ushort[] GenerateWaveform()
        {
            ushort[] wave = new ushort[2048];
			int current = 15;
            int vPulse, k;
            for (k = 0; k < 2048; k++)
            {
                vPulse = (int)(1020 * Math.Abs(Math.Sin(k * 2 * Math.PI / 500)));

				// this hacked to simulate propertional bits...
				if( k == 400 )
					current--;
				if( k == 800 )
					current -= 2;
				if( k == 1200 )
					current -= 4;
				if( k == 1600 )
					current -= 8;
				if( k == 2000 )
					current = 15;

                // pick your current level
				wave[k] = (ushort)((current<<10) + vPulse);

				if( k >= 1700 )
					wave[k] += 0x8000;
            }
            return wave;
        }
        public ushort FireInterval
        {
            get { return this.fireInterval; }
            set
            {
                if (this.fireInterval != value)
                {
                    this.fireInterval = value;
                    this.needRebuildHeader = true;
                }
            }
        }
        public ushort FireStartCount
        {
            get { return this.fireStartCount; }
            set
            {
                if (this.fireStartCount != value)
                {
                    this.fireStartCount = value;
                    this.needRebuildHeader = true;
                }
            }
        }

        public string ColorToUse
        {
            get { return this.colorToUse; }
            set { this.colorToUse = value; }
        }
    }
}

using System;
using VeltaDex.Global;
using VeltaDex.Properties;
using System.Collections.Generic;
using VeltaDex.Image;
namespace VeltaDex.Head
{
	/// <summary>
	/// BaseXaarHHPrinthead inherits from BasePrinthead.
	/// BaseXaar1001HHPrinthead is used by Xaar1001Printhead.
	/// </summary>
	public class BaseXaar1001HHPrinthead : BasePrinthead
	{
		protected byte controlByte		    = 0x11  ; //0x11= Forward Direction, 0x13=Backwards

		// create a lookup table to convert horizontal interlace directly to fire shifts
		// all are multiples of 360 placed in order sequence above.
        static private PrintPassLookupTableBy360Dpi[] lookupTable;

		protected int fireInterval		    = 70    ;
		protected int fireStartCount	    = 6     ;
		protected int firePulseWidth	    = 0x24  ; //36
		protected int tripletWaitCount	    = 2759  ;

		protected bool headReversed		    = false ; // Determines if header is reversed
		protected int factorOf360			= 0		;
        protected bool nozzleShiftSet       = false ;
		protected int lookupIndex			= 0     ;

        /// <summary>
        /// One row per interlace pass count, giving the fire shift in 360 dpi units for each of the
        /// three nozzle groups and whether the forward control byte pairs with forward travel.
        /// </summary>
        struct PrintPassLookupTableBy360Dpi
        {
            public int PassNumber;
            public bool FireABC;    //used to switch betweeen forwards and reverse fire control bytes
            public int AShift;
            public int BShift;
            public int CShift;
        };

        static BaseXaar1001HHPrinthead()
        {
            lookupTable = new PrintPassLookupTableBy360Dpi[4];
            
            lookupTable[0].PassNumber = 1;
            lookupTable[0].FireABC = true;
            lookupTable[0].AShift = 0;
            lookupTable[0].BShift = 0;
            lookupTable[0].CShift = 0;

            
            lookupTable[1].PassNumber = 2;
            lookupTable[1].FireABC = false;
            lookupTable[1].AShift = 0;
            lookupTable[1].BShift = 1;
            lookupTable[1].CShift = 2;

            lookupTable[2].PassNumber = 4;
            lookupTable[2].FireABC = true;
            lookupTable[2].AShift = 4;
            lookupTable[2].BShift = 2;
            lookupTable[2].CShift = 0;

            lookupTable[3].PassNumber = 8;
            lookupTable[3].FireABC = false;
            lookupTable[3].AShift = 0;
            lookupTable[3].BShift = 3;
            lookupTable[3].CShift = 6;
        }

		/// <summary>
		/// Creates a new BaseXaar1001HHPrinthead class.
		/// </summary>
		/// <param name="address">Header hardware address</param>
		/// <param name="name">Printhead's name</param>
		/// <param name="color">Color string; B, C, M, or Y normally</param>
		/// <param name="headDatum">Base Head datum</param>
		/// <param name="angle">Rotational angle of the head</param>
		/// <param name="headReversed">Orientation of the head</param>
		public BaseXaar1001HHPrinthead
			(   int    address      ,
                string   name       ,
                string   color      ,
				DatumLocation headDatum,
                double   angle      ,
				bool	 headReversed)
			: base(address, name, color, headDatum, angle)
		{
			this.headReversed = headReversed;
			this.bpp = 3;
			this.nozzlePitch = 0.005555555555555556;
			this.nozzleCount = 500;
			this.headerSize = 8;
			this.controlByte = 0x11;
            this.fireStartCount = 6;
            this.firePulseWidth = 0x24;
            this.tripletWaitCount = 2759;
            this.fireInterval = 70;
			// Init variables
			InitHeadProperties();
		}

        /// <summary>
        /// The pixels per byte and bytes per load are xaar specific.
        /// </summary>
        protected override void CalculateHeadloadSize()
        {
            pixelsPerByte = 2;
            bytesPerLoad = 256;
        }


        /// <summary>
        /// This function converts the nozzle data that is stored in 
        /// thousandths of an inch to nozzle positions that are thousandths
        /// of a pixel. This is so we can have a fixed load size to the
        /// header that has already been calculated.
        /// </summary>
        protected override void ComputeNozzleMapPixel()
        {
            double x;
            double y;
            // Rounds to the nearest whole multiple of 360 dpi; for example 720 dpi gives 2 and
            // 1080 dpi gives 3.
            factorOf360 = (int)(hDPI / 360.0 + 0.5);

            nozzleShiftSet = false;
            
            maxXPixel = Int32.MinValue;
            maxXPixelReverse = Int32.MinValue;
            minXPixel = Int32.MaxValue;
            minXPixelReverse = Int32.MaxValue;

            for (int i = 0; i < nozzleCount; i++)
            {
                x = nozzleList[i].XPhysical * hDPI;
                nozzleList[i].XPixel = (int)Math.Round(x);

                x = nozzleList[i].XPhysicalReverse * hDPI;
                nozzleList[i].XPixelReverse = (int)Math.Round(x);    
                y = nozzleList[i].YPhysical * vDPI;
                nozzleList[i].YPixel  = (int)Math.Round(y);
                y = nozzleList[i].YPhysicalReverse * vDPI;
                nozzleList[i].YPixelReverse = (int)Math.Round(y);

                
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

		public virtual void FillFromImageCache(IHeadFillSource source, int beginIndex, int endIndex)
		{
				// Get new lines
			lines.Clear();
			ColorLine line, mask;

			for ( int i = 0; i < nozzleCount; i++ )
			{
				Nozzle nozzle = nozzleList[i];

				// Nozzles outside the requested range get an empty line so every nozzle still has
				// an entry in lines.
				if ( nozzle.NozzleNumber >= beginIndex && nozzle.NozzleNumber <= endIndex )
				{
					line = source.GetColorLine(nozzle.YPixel, inkColor);
					mask = source.GetMaskColorLine(nozzle.YPixel, inkColor);
					// With no image line, an empty line is used and the mask is not applied.
					if ( line == null )
						line = new ColorLine(inkColor, null);
					else
						line.MaskWith(mask);
				}
				else
				{
					line = new ColorLine(InkColor, null);
				}

				lines.Add(line);
			}


		}

        protected HeadLoad CreateHeadLoadWithNozzleData(byte[] imageData)
        {
			// Places the nozzle bytes at offset 6 of a 512-byte buffer, so the lower and upper
			// halves each map to 256 load bytes. The input must be no longer than 506 bytes or the
			// copy throws.
			byte[] tmp = imageData; //needed to pad out arrays to work with the burst firing interlaced 016 file swath format.
			imageData = new byte[512];
			Array.Copy(tmp,0,imageData,6,tmp.Length);
            HeadLoad headLoad = new HeadLoad(256);
            byte tmpByte;

            //Line flipping seems to be needed as well.
            if (headReversed)
            {
                // Mirrors the whole 512-byte buffer end for end so a head mounted backwards gets
                // its nozzles in the opposite order.
                for (int i = 0; i < 256; i++)
                {
                    tmpByte = imageData[i];
                    imageData[i] = imageData[511-i];
                    imageData[511-i] = tmpByte;
                }
            }

            //Makes toggling the nozzles on and off easier by having the choice to set a single nozzle in a 
            //bye as opposed to having this done in preprocessing.
            //The following is a bit mask used for the Xaar 1001 Prototype printhead
            for (int i = 0; i < 256; i++)
            {

                // Packs two nozzles into each load byte: a nozzle from the lower half goes into
                // the high nibble and the matching nozzle from the upper half into the low nibble,
                // both read from the end backwards.
                headLoad[i] = (byte)((imageData[255 - i] << 4) + (imageData[511 - i]));
            }


            return headLoad;
        }

        /// <summary>
        /// Figure out the shifting so the head fires in the correct seqence.
        /// </summary>
		protected void SetNozzleShift(int horizontalInterlace)
		{
			// Shifts are computed once per nozzle map; ComputeNozzleMapPixel clears the flag so a
			// DPI change forces a recompute.
			if ( !nozzleShiftSet )
			{
				// Looks up the table row by the power of two of the interlace measured in
				// multiples of 360 dpi, so the table index follows the pass count 1, 2, 4, 8. A
				// result past index 3 would overrun the four-entry table.
				lookupIndex = MathUtils.TwoPowered(horizontalInterlace / factorOf360);
				if ( lookupIndex < 0 )
					lookupIndex = 0;

				for ( int i = 0; i < nozzleCount; i++ )
				{
					// Nozzles cycle through the A, C, B firing groups in that order, so nozzle i
					// takes the shift of group i % 3.
					switch ( i % 3 )
					{
						case 0:
							nozzleList[i].FiringShiftPhaseArray[0] = lookupTable[lookupIndex].AShift;
							break;
						case 1:
							nozzleList[i].FiringShiftPhaseArray[0] = lookupTable[lookupIndex].CShift;
							break;
						case 2:
							nozzleList[i].FiringShiftPhaseArray[0] = lookupTable[lookupIndex].BShift;
							break;
					}
				}

				nozzleShiftSet = true;
			}
		}

        protected void MakeHeadLoadPerpendicularToImageLine(bool reversePass, int horizontalInterlace, int interlaceSkipStart)
		{
			byte[] headByte = new byte[nozzleCount];
            
			if ( horizontalInterlace == 0 )
				horizontalInterlace = 1;

			SetNozzleShift( horizontalInterlace );

			int colorLineCount;

			// xaar from cache thing, need to fill in holes.
			// brittle solution may need to revisit
			if ( lines.Count < nozzleCount )
				lines.AddRange(new ColorLine[nozzleCount-lines.Count]);

			colorLineCount = lines.Count;

			for ( int i = 0; i < colorLineCount; i++ )
			{
				if ( lines[i] == null )
					lines[i] = new ColorLine("ooo", new byte[]{});
			}

			int width = Helper.MatchColorLineWidths(lines);

			if ( reversePass)
			{
				for ( int i = 0; i < colorLineCount; i++ )
				{
					// Offsets each line by the nozzle's pixel position plus its group shift scaled
					// to the current DPI. The factor 8 / 2 converts pixels to bits at 4 bits per
					// pixel; for example 10 px becomes 40 bits.
					lines[i].ShiftRight((nozzleList[i].XPixelReverse + nozzleList[i].FiringShiftPhaseArray[0] * factorOf360) * 8 / 2);
				}
			}

			else
			{
				for ( int i = 0; i < colorLineCount; i++ )
				{
					lines[i].ShiftRight((nozzleList[i].XPixel + nozzleList[i].FiringShiftPhaseArray[0] * factorOf360) * 8 / 2);
				}
			}
			// Widths are matched again because each line was shifted by a different amount.
			width = Helper.MatchColorLineWidths(lines);

			int index, jnc;
			// Each line byte holds two 4-bit pixels. index selects the nibble (0 for the high
			// nibble) and jnc the byte, so a skip start of 3 begins at the low nibble of byte 1.
			index = interlaceSkipStart % 2;
			jnc   = interlaceSkipStart / 2;


			while ( jnc < width )
			{
				if ( index == 0 )
				{
					for (int i = 0; i < nozzleCount; i++)
					{
						Nozzle nozzle = nozzleList[i];
						headByte[nozzle.LoadSequence] =
							(byte)((lines[nozzle.LoadSequence].LineData[jnc] & 0xF0) >> 4);
					}
				}
				else
				{
					for (int i = 0; i < nozzleCount; i++)
					{
						Nozzle nozzle = nozzleList[i];
						headByte[nozzle.LoadSequence] =
							(byte)(lines[nozzle.LoadSequence].LineData[jnc] & 0x0F);
					}
				}

				HeadLoad headLoad = CreateHeadLoadWithNozzleData(headByte);
				swath.Add(headLoad);

				// Advances by the interlace in pixels, carrying whole bytes into jnc; for example
				// index 1 plus interlace 2 gives 3, which becomes jnc + 1 with index 1.
				index += horizontalInterlace;

				while ( index >= 2 )
				{
					jnc += index/2;
					index = index % 2;
				}
			}				
        }

        /// <summary>
        /// Uses the default horizontal interlace of one and an interlace
        /// skip start of zero.
        /// </summary>
        /// <param name="reversePass">true if the pass is in reverse</param>
        public override void MakeHeadLoads( bool reversePass )
		{
			MakeHeadLoads( reversePass, 1, 0 );
		}

		public override void MakeHeadLoads( bool reverse, int horizontalInterlace, int interlaceSkipStart )
		{
			swath.Clear();


			// Priority: Speed 
			MakeHeadLoadPerpendicularToImageLine(reverse, horizontalInterlace, interlaceSkipStart);

			// Picks the control byte from the pass direction relative to head orientation,
			// inverted for the table rows whose FireABC is false. This must run after the head
			// loads so lookupIndex reflects the current interlace.
			if(lookupTable[lookupIndex].FireABC)
			{
				if ( reverse == headReversed )
					controlByte = 0x11;
				else
					controlByte = 0x13;
			}
			else
			{
				if ( reverse == headReversed )
					controlByte = 0x13;
				else
					controlByte = 0x11;
			}



			BuildSwathHeader();

		}

        /// <summary>
        /// Eight bytes: the control byte, then pulse width, triplet wait and interval each
        /// little-endian, then the start count. This matches headerSize.
        /// </summary>
        protected override void BuildSwathHeader()
        {
            swath.Header = new List<byte>();
            swath.Header.Add(controlByte);
            swath.Header.Add((byte)(firePulseWidth));
            swath.Header.Add((byte)(firePulseWidth >> 8));
            swath.Header.Add((byte)(tripletWaitCount));
            swath.Header.Add((byte)(tripletWaitCount >> 8));
            swath.Header.Add((byte)(fireInterval));
            swath.Header.Add((byte)(fireInterval >> 8));
            swath.Header.Add((byte)(fireStartCount));
        }
		public byte[] GetConfigurationHeader()
		{
			byte[] header = new byte[headerSize];
			// Same layout as the swath header but with a fixed 0x10 first byte in place of the
			// direction control byte.
			header[0] = 0x10;
            header[1] = (byte)(firePulseWidth);
            header[2] = (byte)(firePulseWidth >> 8);
            header[3] = (byte)(tripletWaitCount);
            header[4] = (byte)(tripletWaitCount >> 8);
			header[5] = (byte)(fireInterval);
			header[6] = (byte)(fireInterval >> 8);
			header[7] = (byte)(fireStartCount);

			return header;
		}
		
		#region public properties
		
		/// <summary>
		/// Triplet wait count property
		/// </summary>
		public int TripletWaitCount
		{
			get { return tripletWaitCount; }
			set { tripletWaitCount = value; }
		}

		/// <summary>
		/// Fire pulse width property
		/// </summary>
		public int FirePulseWidth
		{
			get { return firePulseWidth; }
			set { firePulseWidth = value; }
		}

		/// <summary>
		/// Fire pulse interval property
		/// </summary>
		public int FirePulseInterval
		{
			get { return fireInterval; }
			set { fireInterval = value; }
		}

		/// <summary>
		/// Fire pulse start count property
		/// </summary>
		public int FirePulseStartCount
		{
			get { return fireStartCount; }
			set { fireStartCount = value; }
		}

		/// <summary>
		/// Head Reversed property
		/// </summary>
		public bool HeadReversed      
		{
			 get { return headReversed; }
		}

		public double HDPI
		{
			get { return hDPI; }
		}

		public double VDPI
		{
			get { return vDPI; }
		}
		#endregion
	}
}

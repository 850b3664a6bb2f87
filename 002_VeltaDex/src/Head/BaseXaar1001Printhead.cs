using System;
using System.Collections.Generic;
using System.Text;
using VeltaDex.Global;
using System.IO;
using System.Windows.Forms;
using VeltaDex.Image;

namespace VeltaDex.Head
{
    /// <summary>
    /// Base xaar printhead is the base class for a printhead with rows of xaar1001 printheads on it
    /// it also holds the necessary data to configure the printhead to the correct operating conditions
    /// as well as build the head load data for each swath.
    /// </summary>
    public abstract class BaseXaar1001Printhead<T> : BasePrintheadCollection<T>
        where T : BaseXaar1001HHPrinthead
    {
        #region Private vars

        protected const int ROW_GAP_IN_MICRON = 4798; 

        protected DatumLocation datum;

        protected bool firstRowReversed = false;

        #endregion

        /// <summary>
        /// Abstract method that instantiates rows with different positions and data.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <param name="headDatum"></param>
        /// <param name="angle"></param>
        /// <param name="firstRowReversed"></param>
        protected abstract void InstantiateRows(
            int address,
            string name,
            string color,
            DatumLocation headDatum,
            double angle,
            bool firstRowReversed);


        protected abstract void UpdateRowDatum(DatumLocation headDatum);

        /// <summary>
        /// Constructor that instantiates the necessary fields and then calls the InstatiateRow fun c
        /// </summary>
        /// <param name="address"></param>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <param name="headDatum"></param>
        /// <param name="angle"></param>
        /// <param name="firstRowReversed"></param>
        public BaseXaar1001Printhead
            (int address,
            string name,
            string color,
            DatumLocation headDatum,
            double angle,
            bool firstRowReversed)
        {
            this.datum = headDatum;
            this.firstRowReversed = firstRowReversed;
            InstantiateRows(address, name, color, headDatum, angle, firstRowReversed);
        }
        /// <summary>
        /// Fill the printhead rows with data from the datasource.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public virtual void FillHeadsFromCache(
            IHeadFillSource source,
            int begin, 
            int end)
        {
            // Each row of nozzles covers every other image line, so the line range is halved and
            // odd ends decide which row gets the extra line at each end.
            int beginIndex = begin/2;
            bool beginOdd = !((begin % 2) == 0);
            int endIndex = end/2;
            bool endOdd = !((end % 2) == 0);

            // The row order is swapped when the first row is mounted reversed, so the odd-line
            // offset moves to the other head.
            if (firstRowReversed)
            {
                if ( beginOdd )
                {
                    if (endOdd)
                    {
                        heads[0].FillFromImageCache(source, beginIndex, endIndex);
                        heads[1].FillFromImageCache(source, beginIndex+1, endIndex);
                    }
                    else
                    {
                        heads[0].FillFromImageCache(source, beginIndex, endIndex - 1);
                        heads[1].FillFromImageCache(source, beginIndex + 1, endIndex);
                    }
                }
                else
                {
                    if (endOdd)
                    {
                        heads[0].FillFromImageCache(source, beginIndex, endIndex);
                        heads[1].FillFromImageCache(source, beginIndex, endIndex);
                    }
                    else
                    {
                        heads[0].FillFromImageCache(source, beginIndex, endIndex - 1);
                        heads[1].FillFromImageCache(source, beginIndex, endIndex);
                    }
                }
            }
            else
            {
                if ( beginOdd )
                {
                    if (endOdd)
                    {
                        // Both ends are odd, so this is handled before the general branches below
                        // and returns to avoid filling twice.
                        heads[1].FillFromImageCache(source, beginIndex, endIndex);
                        heads[0].FillFromImageCache(source, beginIndex + 1, endIndex);
                        return;
                    }
                }
                
                if ( beginOdd )
                {
                    heads[1].FillFromImageCache(source, beginIndex, endIndex - 1);
                    heads[0].FillFromImageCache(source, beginIndex + 1, endIndex);
                }
                else if ( endOdd )
                {
                    heads[1].FillFromImageCache(source, beginIndex, endIndex);
                    heads[0].FillFromImageCache(source, beginIndex, endIndex);
                }
                else
                {
                    heads[1].FillFromImageCache(source, beginIndex, endIndex - 1);
                    heads[0].FillFromImageCache(source, beginIndex, endIndex);
                }
            }
        }

        /// <summary>
        /// I doublt that the xaar printhead will require any of this 1000 hd stuff since
        /// it has integrated image buffers within it.
        /// </summary>
        /// <param name="muxOutBuffer"></param>
        /// <param name="reversePass"></param>
        /// <param name="fires"></param>
        protected override void ConstructCarriageSwathHeader(HeadSwath muxOutBuffer, 
                                 bool reversePass, int fires)
        {

            muxOutBuffer.Header = GetSwathHeader(false, reversePass, fires);
        }

        protected List<byte> GetSwathHeader(bool configuration, bool reverse, int firesInSwath)
        {
            List<byte> header;
            // 0x10 is combined with bit 0 for forward or bit 1 for reverse travel.
            byte flags = 0x10;

            // print swath preset is 17
            int presetSize = 1 + 16;
            int imageSize = heads.Count * heads[0].HeaderSize;

            header = new List<byte>(presetSize + imageSize);
            
            // leading padding
            for (int i = 0; i < 4; i++)
                header.Add(0x00);

            for (int i = 0; i < 4; i++)
                header.Add(0xff);

            if (!reverse)
                flags |= 0x01;
            else
                flags |= 0x02;

            header.Add(flags);
            header.Add((byte)heads.Count);
            header.Add((byte)heads[0].HeaderSize);

            if (configuration)
            {
                header.Add(0xF8);
                header.Add(0x07);
                header.Add(0x01);
                header.Add(0x00);
                header.Add(0x00);
                header.Add(0x00);
            }
            else
            {
                // Fire count is written as 32-bit little-endian after the two fixed bytes.
                header.Add(0x00);
                header.Add(0x01);
                header.Add((byte)(firesInSwath));
                header.Add((byte)(firesInSwath >> 8));
                header.Add((byte)(firesInSwath >> 16));
                header.Add((byte)(firesInSwath >> 24));
            }
            for (int i = 0; i < heads.Count; i++)
            {
                if (configuration)
                    header.AddRange(heads[i].GetConfigurationHeader());
                else
                    header.AddRange(heads[i].GetHeadSwathHeader());
            }

            return header;
        }
        public List<byte> GetConfigurationSwath(string file)
        {
            List<byte> configSwath;

            // The configuration swath declares one fire and carries the same configuration block
            // twice.
            configSwath = GetSwathHeader(true, false, 0x01);
            string waveform_ID;
			string sample_clock;
            byte[] configData = GetConfigurationData(file, out waveform_ID, out sample_clock);

            // If the file could not be read, the error has been shown and null is returned.
            if (configData == null)
                return null;
            for (int i=0; i < 2; i++)
            {
                configSwath.AddRange(configData);
            }

            return configSwath;
        }
		/// <summary>
		/// Reads the sample clock from the binary configuration data of the .016 file
		/// </summary>
		public static string GetSampleClock(string file)
		{
			try
            {
                ASCIIEncoding ascii = new ASCIIEncoding();
                FileStream fileReader = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                BinaryReader configReader = new BinaryReader(fileReader, Encoding.ASCII);

    			// 4086 = 6 + 2 × 2040, so this reads the waveform ID and sample clock that follow
    			// both data blocks.
    			fileReader.Seek(4086, SeekOrigin.Begin);

                string waveform_ID = ascii.GetString(configReader.ReadBytes(4));
                string sampleclock = ascii.GetString(configReader.ReadBytes(4));
                configReader.Close();
                return sampleclock;
            }
            catch (Exception e)
            {
                // Errors are reported to the user and null is returned, so callers must handle
                // null.
                MessageBox.Show(e.Message, "GetSampleClock() error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return null;
            }
		}

        /// <summary>
        /// Read the register configuration data, waveform ID and sample clock
        /// from the given .016 configuration file
        /// </summary>
        public static byte[] GetConfigurationData(string file, out string waveformID, out string sampleClock)
        {
            try
            {
                ASCIIEncoding ascii = new ASCIIEncoding();
                FileStream fileReader = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                BinaryReader configReader = new BinaryReader(fileReader, Encoding.ASCII);

                // Skips a 6-byte lead, then reads two 2040-byte ASCII blocks followed by 4-byte ID
                // and clock fields.
                fileReader.Seek(6, SeekOrigin.Begin);

                byte[] branchBytes = configReader.ReadBytes(2040);
                byte[] branchBackBytes = configReader.ReadBytes(2040);

                waveformID   = ascii.GetString(configReader.ReadBytes(4));
				sampleClock  = ascii.GetString(configReader.ReadBytes(4));
                configReader.Close();


                byte tmpByte;

				//The following could be done in one line but left in this way if further optimization is required
				for (int i = 0; i < 2040; i += 2)
				{
					tmpByte = branchBytes[i];
					branchBytes[i] = branchBytes[i + 1];
					branchBytes[i + 1] = tmpByte;
						
					tmpByte = branchBackBytes[i];
					branchBackBytes[i] = branchBackBytes[i + 1];
					branchBackBytes[i + 1] = tmpByte;

					branchBytes[i] = MathUtils.AsciiToHex( branchBytes[i] );
					branchBytes[i + 1] = MathUtils.AsciiToHex(branchBytes[i + 1]);

					branchBackBytes[i] = MathUtils.AsciiToHex(branchBackBytes[i]);
					branchBackBytes[i + 1] = MathUtils.AsciiToHex(branchBackBytes[i + 1]);

					branchBytes[i] = (byte)((branchBackBytes[i] << 4) + branchBytes[i]);
					branchBytes[i + 1] = (byte)((branchBackBytes[i + 1] << 4) + branchBytes[i + 1]);
				}

                return branchBytes;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "GetConfigurationData() error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                waveformID = null;
                sampleClock = null;
                return null;
            }
        }

        public int ConfigurationDataLength
        {
            get { return 2040; }
        }

        public DatumLocation HeadDatum
        {
            get { return datum; }
            set 
            { 
                datum = value;
                UpdateRowDatum(datum);
            }
        }

        public string Color
        {
            get { return heads[0].InkColor; }
        }

        public string ID
        {
            get { return heads[0].HeadName; }
        }
    }

}

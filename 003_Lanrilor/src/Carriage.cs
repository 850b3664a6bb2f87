/*
 * Drives the configured printheads through one carriage pass. The constructor builds one head per
 * configured element, and SetDPI sets each head's fire timing. SetActive splits the heads into
 * active and inactive by a color map. FillDataLines, MakeHeadSwaths and MakeCarriageSwath act only
 * on the active heads, so SetActive must run first. MakeCarriageSwath pads the active heads to
 * equal load counts, trims fires that are blank on every head from both ends, and interleaves the
 * rest fire by fire behind 3-byte per-head headers. It then packs the result behind a 12-byte
 * header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeltaDex.Head;
using VeltaDex.Image;

namespace Lanrilor
{
    /// <summary>
    /// The list itself holds every configured head in configuration order. After SetActive,
    /// activeHeads and inactiveHeads together contain each of those heads exactly once.
    /// </summary>
    public class Carriage : List<RicohPrinthead>
    {
        #region Constants
        /// <summary>
        /// SetDPI divides this by the horizontal DPI to get the encoder counts between fires.
        /// </summary>
        public const int ENCODER_COUNT_PER_INCH = 1200; 
        #endregion

        #region Fields
        private PrintheadConfiguration headConfig;
        private List<RicohPrinthead> activeHeads;
        private List<RicohPrinthead> inactiveHeads;
        #endregion

        #region Constructor
        public Carriage(PrintheadConfiguration headConfig)
        {
            this.headConfig = headConfig;
            // Reused for every head. All four fields are assigned in each iteration before it is
            // passed, because a struct local must be fully assigned before use.
            DatumLocation location;
            foreach (HeadElement element in headConfig.HeadConfiguration.Heads)
            {
                location.XForward = element.HeadDatumX;
                location.YForward = element.HeadDatumY;
                location.XReverse = element.HeadDatumXReverse;
                location.YReverse = element.HeadDatumYReverse;
                
                this.Add(new RicohPrinthead(
                        element.HeadAddress,
                        element.ID,
                        element.Color,
                        location,
                        element.SaberAngle,
                        element.CANAddress
                    ));
            }
            this.activeHeads = new List<RicohPrinthead>();
            this.inactiveHeads = new List<RicohPrinthead>();
        }        
        #endregion

        public void SetDPI(double hdpi, double vdpi)
        {
            foreach (RicohPrinthead head in this)
            {
                // Truncating conversion: hdpi 600 gives 1200 / 600 = 2, while hdpi 720 gives 1.67,
                // stored as 1. Both setters mark a head's header for rebuild only when the value
                // changes.
                head.FireInterval = (ushort)(ENCODER_COUNT_PER_INCH / hdpi);
                head.FireStartCount = 2;
                head.SetHeadProperties(hdpi, vdpi);
            }
        }
        /// <summary>
        /// Tries the head name first, with an "odd" or "even" suffix removed (matched ignoring
        /// case), against the map colors; for example, "CyanOdd" is tried as "Cyan". If that fails,
        /// the head's InkColor is tried. A head matching neither goes to inactiveHeads.
        /// </summary>
        public void SetActive(VeltaDex.Image.ColorMap map)
        {
            this.activeHeads.Clear();
            this.inactiveHeads.Clear();
string tmpStr;
            bool found;
            int n;
            for (int k = 0; k < this.Count; k++)
            {
                found = false;
if (this[k].HeadName.EndsWith("odd", StringComparison.CurrentCultureIgnoreCase))
{
    tmpStr = this[k].HeadName.Substring(0, this[k].HeadName.Length - 3);
}
else if (this[k].HeadName.EndsWith("even", StringComparison.CurrentCultureIgnoreCase))
{
    tmpStr = this[k].HeadName.Substring(0, this[k].HeadName.Length - 4);
}
else
{
    tmpStr = this[k].HeadName;
}
                for (int m = 0; m < map.NumberOfColors; m++)
                {
if (map[m].Equals(tmpStr, StringComparison.CurrentCultureIgnoreCase))
                    {
                        activeHeads.Add(this[k]);
                        // The stripped name, in the head's own casing, becomes the color that the
                        // head's FillDataLines requests from the fill source.
                        this[k].ColorToUse = tmpStr;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    for (n = 0; n < map.NumberOfColors; n++)
                    {
                        if (map[n].Equals(this[k].InkColor, StringComparison.CurrentCultureIgnoreCase))
                        {
                            activeHeads.Add(this[k]);
                            this[k].ColorToUse = this[k].InkColor;
                            break;
                        }
                    }
                    // n equals NumberOfColors only when the loop ran to the end without a break,
                    // meaning InkColor matched no map color.
                    if (n == map.NumberOfColors)
                    {
                        this.inactiveHeads.Add(this[k]);
                    }
                }
            }
        }
        public void FillDataLines(IHeadFillSource source)
        {
            foreach (RicohPrinthead head in this.activeHeads)
            {
                head.FillDataLines(source);
            }
        }
        /// <summary>
        /// Starts MakeHeadLoads for every active head at once through asynchronous delegate
        /// BeginInvoke, passing the delegate as the state object. Each EndInvoke then blocks until
        /// its head finishes and rethrows any exception from it, so the method returns only after
        /// all heads are done.
        /// </summary>
        public void MakeHeadSwaths(bool reversePass)
        {
            List<IAsyncResult> resultList = new List<IAsyncResult>();
            Action<RicohPrinthead> caller = new Action<RicohPrinthead>((RicohPrinthead head) =>
            {
                head.MakeHeadLoads(reversePass);
            });
            for (int k = 0; k < this.activeHeads.Count; k++)
            {
                resultList.Add(caller.BeginInvoke(this.activeHeads[k], null, caller));
            }
            for (int k = 0; k < resultList.Count; k++)
            {
                IAsyncResult ar = resultList[k];
                caller = (Action<RicohPrinthead>)ar.AsyncState;
                caller.EndInvoke(ar);
            }

        } 
        /// <summary>
        /// totalFire is the padded load count shared by all active heads. The two empty counts are
        /// the blank fires trimmed from each end, and dataLen is the uncompressed length. Padding
        /// must come first, because MuxHeadLoads reads every active head's load at every index
        /// below totalFire.
        /// </summary>
        public void MakeCarriageSwath(bool reversePass, out int totalFire, out int emptyFireToBegin, out int emptyFireToEnd, out int dataLen, out byte[] data)
        {
            VeltaDex.Head.HeadSwath uncompressed = new VeltaDex.Head.HeadSwath();

            //Match all active Head fire count
            totalFire = MatchHeadLoadWidths();

            //Fill single swath buffer with active head loads
            MuxHeadLoads(uncompressed, reversePass, totalFire, out emptyFireToBegin, out emptyFireToEnd);

            //Transform the data into a byte array
            byte[] uncompressedData = uncompressed.ToBytes(1);
            dataLen = uncompressedData.Length;

            //Compress raw data
            this.Compress(uncompressedData, out data);
        }


        // Aligns widths of all printheads by stuffing them with blank loads if needed.  
        //      New fire count is the size of a fire count of widest printhead load.
        private int MatchHeadLoadWidths()
        {
            int numberOfLoads = 0;
            for (int k = 0; k < this.activeHeads.Count; k++)
            {
                if (numberOfLoads < this.activeHeads[k].Loads.Count)
                {
                    numberOfLoads = this.activeHeads[k].Loads.Count;
                }
            }
            for (int k = 0; k < this.activeHeads.Count; k++)
            {
                // Example: active heads holding 100, 96 and 100 loads give numberOfLoads 100. The
                // second head is padded by 4 loads of its BytesPerHeadLoad, and the others by 0.
                this.activeHeads[k].Loads.PadHeadLoads(numberOfLoads - this.activeHeads[k].Loads.Count, this.activeHeads[k].BytesPerHeadLoad);
            }
            return numberOfLoads;
        }
        //  Creates head load multiplexed buffer
        private void MuxHeadLoads(VeltaDex.Head.HeadSwath muxOutBuffer, bool reverse, int fires, out int emptyFireToBegin, out int emptyFireToEnd)
        {
            // On a reverse pass, each active head's loads are reversed first, so all later indexes
            // count from the other end. Inactive-head entries are written first, then the
            // non-blank fires.
            int nMuxFire;
            //Reverse all swaths in reverse pass
            if (reverse)
            {
                //Reverse all the swaths in reverse pass    
                for (nMuxFire = 0; nMuxFire < this.activeHeads.Count; nMuxFire++)
                {
                    this.activeHeads[nMuxFire].Loads.Reverse();
                }
            }

            //Scan all fires for blank fires in the beginning and in the end
            emptyFireToBegin = 0;
            emptyFireToEnd = 0;
            bool fireAllBlank;
            int nSwath;
            byte[] loadDataBlock;
            // A fire counts as blank only if its load is blank on every active head. Example: with
            // 10 fires where indexes 0-2 and 8-9 are blank on all heads, this gives 3 and the
            // trailing scan gives 2.
            for (nMuxFire = 0; nMuxFire < fires; nMuxFire++)
            {
                fireAllBlank = true;
                for (nSwath = 0; nSwath < this.activeHeads.Count; nSwath++)
                {
                    loadDataBlock = this.activeHeads[nSwath].Loads[nMuxFire].LoadData;
                    fireAllBlank = fireAllBlank && VeltaDex.Head.Helper.IsArrayBlank(loadDataBlock);
                }
                if (fireAllBlank == true)
                {
                    emptyFireToBegin++;
                }
                else
                {
                    break;
                }
            }
            // If every fire is blank, both counts reach fires, so the mux loop below emits nothing
            // and the all-blank branch takes over.
            for (nMuxFire = fires - 1; nMuxFire >= 0; nMuxFire--)
            {
                fireAllBlank = true;
                for (nSwath = 0; nSwath < this.activeHeads.Count; nSwath++)
                {
                    loadDataBlock = this.activeHeads[nSwath].Loads[nMuxFire].LoadData;
                    fireAllBlank = fireAllBlank && VeltaDex.Head.Helper.IsArrayBlank(loadDataBlock);
                }
                if (fireAllBlank == true)
                {
                    emptyFireToEnd++;
                }
                else
                {
                    break;
                }
            }

            // Taken from the first load of the first active head, so at least one active head with
            // a load is needed. It is written as 16 bits little-endian; for example, 300 becomes
            // 0x2C, 0x01.
            int fireCount = this.activeHeads[0].Loads[0].Count;
            //Create a dummy swath header
            //First two bytes holds fire count
            //Third byte is the head address
            for (int k = 0; k < this.inactiveHeads.Count; k++)
            {
                // Each inactive head appears once per swath, not once per fire, as a header with
                // its own address followed by a new HeadLoad of fireCount.
                VeltaDex.Head.HeadLoad dummyHeader = new VeltaDex.Head.HeadLoad(3);
                dummyHeader.LoadData[0] = (byte)fireCount;
                dummyHeader.LoadData[1] = (byte)(fireCount >> 8);
                dummyHeader.LoadData[2] = (byte)this.inactiveHeads[k].Address;
                muxOutBuffer.Add(dummyHeader);

                //Create a dummy fire
                muxOutBuffer.Add(new VeltaDex.Head.HeadLoad(fireCount));
            }

            //Iterate over all fires and all heads to create a multiplexed stream
            for (int activeFireIndex = emptyFireToBegin; activeFireIndex < fires - emptyFireToEnd; activeFireIndex++)
            {
                // Fire-major order: for each fire, every active head's header and load in
                // activeHeads order, then the next fire.
                for (int headIndex = 0; headIndex < this.activeHeads.Count; headIndex++)
                {
                    VeltaDex.Head.HeadLoad dummyHeader = new VeltaDex.Head.HeadLoad(3);
                    dummyHeader.LoadData[0] = (byte)fireCount;
                    dummyHeader.LoadData[1] = (byte)(fireCount >> 8);
                    dummyHeader.LoadData[2] = (byte)this.activeHeads[headIndex].Address;
                    muxOutBuffer.Add(dummyHeader);
                    muxOutBuffer.Add(this.activeHeads[headIndex].Loads[activeFireIndex]);
                }
            }

            //If all loads are blank, send one fire, in the middle of the swath
            if (emptyFireToBegin == fires)
            {
                // Each active head's load 0 is sent, and the counts are reset to sum to fires - 1.
                // For example, 10 fires give 4 before and 5 after.
                for (int headIndex = 0; headIndex < this.activeHeads.Count; headIndex++)
                {
                    VeltaDex.Head.HeadLoad dummyHeader = new VeltaDex.Head.HeadLoad(3);
                    dummyHeader.LoadData[0] = (byte)fireCount;
                    dummyHeader.LoadData[1] = (byte)(fireCount >> 8);
                    dummyHeader.LoadData[2] = (byte)this.activeHeads[headIndex].Address;
                    muxOutBuffer.Add(dummyHeader);
                    muxOutBuffer.Add(this.activeHeads[headIndex].Loads[0]);
                }
                emptyFireToBegin = (fires - 1) / 2;
                emptyFireToEnd = fires - 1 - emptyFireToBegin;
            }

            if (reverse)
            {
                // The counts were taken on reversed loads, so swapping makes each refer to the
                // same end as in the unreversed order.
                int tmp = emptyFireToBegin;
                emptyFireToBegin = emptyFireToEnd;
                emptyFireToEnd = tmp;
            }
        }

        /// <summary>
        /// Example bound: a 1000-byte swath allocates 12 + 1000 + 8 = 1020 bytes, then the array
        /// shrinks to 12 plus the encoded length. The returned value equals that final length.
        /// </summary>
        public int Compress(byte[] swath, out byte[] compressedData)
        {
            /*Create swath data   
             * bytes[0 - 3] - zero
             * bytes[4 - 7] - filler marker
             * bytes[8 - 11] - data length of compressed DATA
             * bytes[12:..)  - compressed data
             */

            // worst case size of packbits output plus header
            compressedData = new byte[12 + swath.Length + (swath.Length / 128 + 1)];
            
            compressedData[0] = ((byte)0);
            compressedData[1] = ((byte)0);
            compressedData[2] = ((byte)0);
            compressedData[3] = ((byte)0);

            compressedData[4] = ((byte)238);
            compressedData[5] = ((byte)238);
            compressedData[6] = ((byte)238);
            compressedData[7] = ((byte)238);
            //compress
            int compressedSize = VeltaDex.Global.PackbitsCompression.Encode(
                    compressedData,
                    12,
                    swath,
                    swath.Length
                );
            // Stored little-endian; for example, an encoded length of 1000 becomes E8 03 00 00.
            compressedData[8] = ((byte)(compressedSize & 0xFF));  //Compressed data total length
            compressedData[9] = ((byte)((compressedSize & 0xFF00) >> 8));
            compressedData[10] = ((byte)((compressedSize & 0xFF0000) >> 16));
            compressedData[11] = ((byte)(((long)(compressedSize & 0xFF000000)) >> 24));
            int size = compressedSize + 12;
            Array.Resize<byte>(ref compressedData, size);
            return size;
        }
    }
}

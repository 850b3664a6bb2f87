/*
 * Models one printhead as a row of nozzles and turns one image line per nozzle into byte chunks
 * for loading. Nozzle positions are laid out from a datum along the head's angle at a fixed pitch,
 * then scaled by the horizontal and vertical DPI into pixel coordinates and X extents for forward
 * and reverse passes. MakeHeadLoads pads the line list to one line per nozzle and shifts each line
 * by its nozzle's X pixel offset. It then evens out the widths and walks the lines column by
 * column, handing each column's bytes to a builder chosen by bpp. The datum and the nozzle maps
 * are read and written under datumLock, and BuildSwathHeader is left to derived classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VeltaDex.Image;

namespace VeltaDex.Head
{
    public abstract partial class BasePrinthead
    {
        /// <summary>
        /// Guards carriageDatumOffset and the nozzle-map passes that read it, so ResetDatum cannot
        /// swap the datum partway through a recompute.
        /// </summary>
        protected readonly Object datumLock = new Object();
        /// <summary>
        /// Forward and reverse origin of nozzle 0, in the physical units that ComputeNozzleMapPixel
        /// multiplies by DPI.
        /// </summary>
        protected DatumLocation carriageDatumOffset;

        protected string headName;
        protected string inkColor;
        protected double hDPI;
        protected double vDPI;
        protected double nozzlePitch;
        protected double saberAngle;
        protected int bpp;
        protected int bytesPerLoad;
        protected int pixelsPerByte;
        protected int headerSize;
        protected int nozzleCount;
        protected int address;
        protected int maxXPixel;
        protected int maxXPixelReverse;
        protected int minXPixel;
        protected int minXPixelReverse;

        /// <summary>
        /// When true, ComputeNozzleMapPhysical rebuilds every nozzle position; the flag is cleared
        /// once that is done.
        /// </summary>
        protected bool nozzleMapIsDirty;
        protected bool printActive;
        /// <summary>
        /// Filled by InitHeadProperties; after InitNozzleLoadOrder sorts it, entry i supplies the
        /// shift for lines[i].
        /// </summary>
        protected List<Nozzle> nozzleList = new List<Nozzle>();
        /// <summary>
        /// One image line per nozzle; PrepForHeadLoads pads it up to nozzleCount before loads are
        /// built.
        /// </summary>
        protected List<ColorLine> lines = new List<ColorLine>();

        protected HeadSwath swath = new HeadSwath();
        
        protected abstract void BuildSwathHeader();

        /// <summary>
        /// hDPI, vDPI and the nozzle list keep their defaults until SetHeadProperties and
        /// InitHeadProperties run.
        /// </summary>
        public BasePrinthead(int address, string headName, string inkColor, DatumLocation headDatumOffset, double SaberAngle, int bpp)
        {
            this.address = address;
            this.headName = headName;
            this.inkColor = inkColor;
            carriageDatumOffset = headDatumOffset;
            this.saberAngle = SaberAngle;
            this.bpp = bpp;
            nozzleMapIsDirty = false;
        }

        /// <summary>
        /// Same as the other constructor, with bpp fixed at 1.
        /// </summary>
        public BasePrinthead(int address, string headName, string inkColor, DatumLocation headDatumOffset, double SaberAngle)
        {
            this.address = address;
            this.headName = headName;
            this.inkColor = inkColor;
            carriageDatumOffset = headDatumOffset;
            this.saberAngle = SaberAngle;
            this.bpp = 1;
            nozzleMapIsDirty = false;
        }

        /// <summary>
        /// Only replaces the datum; nozzle positions keep the old datum until UpdateHeadProperties
        /// recomputes the map.
        /// </summary>
        public virtual void ResetDatum(DatumLocation newHeadDatum)
        {
            System.Threading.Monitor.Enter(datumLock);
            carriageDatumOffset = newHeadDatum;
            System.Threading.Monitor.Exit(datumLock);
        }

        /// <summary>
        /// The order matters: the dirty flag forces the physical rebuild, the pixel map reads those
        /// physical positions, and the load-order sort runs last because it reorders nozzleList.
        /// </summary>
        public virtual void UpdateHeadProperties()
        {
            nozzleMapIsDirty = true;
            ComputeNozzleMapPhysical();
            ComputeNozzleMapPixel();
            InitNozzleLoadOrder();
        }

        /// <summary>
        /// Recomputes load size and pixel positions for the new resolution but reuses the existing
        /// physical positions; the header is built after bytesPerLoad and the pixel extents are
        /// updated.
        /// </summary>
        public virtual void SetHeadProperties(double horizontalDPI, double verticalDPI, int bitsPerPixel)
        {
            this.hDPI = horizontalDPI;
            this.vDPI = verticalDPI;
            this.bpp = bitsPerPixel;
            CalculateHeadloadSize();
            ComputeNozzleMapPixel();
            BuildSwathHeader();
        }

        public virtual void SetHeadProperties(double horizontalDPI, double verticalDPI)
        {
            SetHeadProperties(horizontalDPI, verticalDPI, 1);
        }

        /// <summary>
        /// Discards any existing lines and creates one blank line of the given width per nozzle.
        /// </summary>
        public virtual void InitHeadLines(long lineWidth)
        {
            lines.Clear();
            for (int i = 0; i < nozzleCount; i++)
            {
                lines.Add(new ColorLine(inkColor, lineWidth));
            }
        }

        /// <summary>
        /// The steps run in order: pad and match lines, shift each line by its nozzle offset for
        /// the pass direction, round the width up to the skip size, then transpose into chunks.
        /// </summary>
        public virtual void MakeHeadLoads([MarshalAs(UnmanagedType.U1)] bool reverse, int horizontalInterlace, int interlaceSkipStart)
        {
            PrepForHeadLoads();
            int dataLength;
            // 8 / (8 / bpp) gives 1 for bpp 1, 2 for bpp 2 and 4 for bpp 4; bpp 3 gives 8 / 2 = 4.
            int bytesPerSkip = 8 / (8 / bpp); //skip is horizontal interlace width

            if (reverse)
            {
                ShiftLinesRightReverse();
            }
            else
            {
                ShiftLinesRight();
            }

            // The width is rounded up to a multiple of bytesPerSkip, e.g. 10 with bpp 4 becomes
            // 12.
            dataLength = Helper.MatchColorLineWidths(lines);

            //Make sure it lines up with the skip distance
            while (dataLength % bytesPerSkip != 0)
            {
                dataLength++;
            }

            // Only lines[0] is grown to the rounded width; the following MatchColorLineWidths call
            // supplies the length that the transpose walks.
            if (lines[0].Length != dataLength)
            {
                lines[0].ResizeLine(dataLength);
            }

            int longestLineLengthInBytes = Helper.MatchColorLineWidths(lines);

            TransposeHeadLoads(longestLineLengthInBytes, horizontalInterlace, interlaceSkipStart);
        }

        public virtual void MakeHeadLoads(int horizontalInterlace, int interlaceSkipStart)
        {
            MakeHeadLoads(false, horizontalInterlace, interlaceSkipStart);
        }

        public virtual void MakeHeadLoads([MarshalAs(UnmanagedType.U1)] bool reverse)
        {
            MakeHeadLoads(reverse, 1, 0);
        }

        public virtual void MakeHeadLoads()
        {
            MakeHeadLoads(false);
        }

        public virtual List<byte> GetHeadSwathHeader()
        {
            return swath.Header;
        }

        public virtual void Clear()
        {
            // Clears the image data and loads but leaves the nozzle map and header settings in
            // place.
            lines.Clear();
            swath.Clear();
        }

        public HeadSwath Loads
        {
            get { return swath; }
            set { swath = value; }
        }

        public int Address
        {
            get { return address; }
        }

        public string HeadName
        {
            get { return headName; }
        }

        public string InkColor
        {
            get { return inkColor; }
        }

        public DatumLocation HeadDatum
        {
            get { return carriageDatumOffset; }
            set { carriageDatumOffset = value; }
        }

        public double SaberAngle
        {
            get { return saberAngle; }
            set { saberAngle = value; }
        }

        public int HeaderSize
        {
            get { return headerSize; }
        }

        public int PixelsPerByte
        {
            get { return pixelsPerByte; }
        }

        public int BitsPerPixel
        {
            get { return bpp; }
        }

        public int BytesPerHeadLoad
        {
            get { return bytesPerLoad; }
        }

        public int MaximumXPixel
        {
            get { return maxXPixel; }
        }

        public int MinimumXPixel
        {
            get { return minXPixel; }
        }

        public int MaximumXPixelReverse
        {
            get { return maxXPixelReverse; }
        }

        public int MinimumXPixelReverse
        {
            get { return minXPixelReverse; }
        }

        public double HorizontalDPI
        {
            get { return hDPI; }
        }

        public double VerticalDPI
        {
            get { return vDPI; }
        }

        public bool PrintActive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return printActive; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { printActive = value; }
        }

        //Allocate nozzle list only when needed to reduce memory overhead
        protected virtual void InitHeadProperties()
        {
            if (nozzleList.Count == 0)  //Not allocated if 0
            {
                // Nozzles are created only while the list is empty, so later calls skip both the
                // allocation and the recompute.
                for (int i = 0; i < nozzleCount; i++)
                {
                    Nozzle newNozzle = new Nozzle();
                    newNozzle.NozzleNumber = i;
                    nozzleList.Add(newNozzle);
                }

                CalculateHeadloadSize();
                UpdateHeadProperties();
            }
        }

        protected virtual void InitNozzleLoadOrder()
        {
            for (int i = 0; i < nozzleCount; i++)
            {
                // Each nozzle's load sequence is taken from its current position in the list.
                nozzleList[i].LoadSequence = i;
            }

            // ShiftLinesRight and ShiftLinesRightReverse pair lines[i] with nozzleList[i], so the
            // order left by this sort decides which offset each line gets.
            nozzleList.Sort(new NozzleComparer(SortOrder.LoadOrder));
        }

        protected virtual void ComputeNozzleMapPhysical()
        {
            System.Threading.Monitor.Enter(datumLock);

            // Converts the angle from degrees to radians for Math.Cos and Math.Sin.
            double headAngle = saberAngle * 0.017453292519943295;

            if (nozzleMapIsDirty)
            {
                // Nozzle 0 is set first because every later nozzle is offset from it; at i = 0 the
                // loop writes back the same value. With angle 0, pitch 0.1 and datum X 2, nozzle 3
                // sits at X 2.3 with Y unchanged; at 90 degrees X stays at about 2 and Y grows by
                // 0.1 per nozzle.
                nozzleList[0].NozzleNumber = 0;
                nozzleList[0].XPhysical = carriageDatumOffset.XForward;
                nozzleList[0].YPhysical = carriageDatumOffset.YForward;
                nozzleList[0].XPhysicalReverse = carriageDatumOffset.XReverse;
                nozzleList[0].YPhysicalReverse = carriageDatumOffset.YReverse;
                for (int i = 0; i < nozzleCount; i++)
                {
                    nozzleList[i].NozzleNumber = i;
                    nozzleList[i].XPhysical = Math.Cos(headAngle) * (nozzlePitch * i) + nozzleList[0].XPhysical;
                    nozzleList[i].YPhysical = Math.Sin(headAngle) * (nozzlePitch * i) + nozzleList[0].YPhysical;
                    nozzleList[i].XPhysicalReverse = Math.Cos(headAngle) * (nozzlePitch * i) + nozzleList[0].XPhysicalReverse;
                    nozzleList[i].YPhysicalReverse = Math.Sin(headAngle) * (nozzlePitch * i) + nozzleList[0].YPhysicalReverse;
                }
                nozzleMapIsDirty = false;
            }

            System.Threading.Monitor.Exit(datumLock);
        }

        protected virtual void ComputeNozzleMapPixel()
        {
            // Sentinels so the first nozzle always replaces them; with nozzleCount 0 they stay at
            // the extremes.
            maxXPixel = Int32.MinValue;
            maxXPixelReverse = Int32.MinValue;
            minXPixel = Int32.MaxValue;
            minXPixelReverse = Int32.MaxValue;

            System.Threading.Monitor.Enter(datumLock);

            for (int i = 0; i < nozzleCount; i++)
            {
                double temp;
                temp = nozzleList[i].XPhysical * hDPI;
                // Math.Round rounds halves to even: 0.5 physical at 600 DPI gives 300, but 2.5
                // gives 2; with hDPI still 0, every XPixel is 0.
                nozzleList[i].XPixel = (int)Math.Round(temp);
                temp = nozzleList[i].XPhysicalReverse * hDPI;
                nozzleList[i].XPixelReverse = (int)Math.Round(temp);

                temp = nozzleList[i].YPhysical * vDPI;
                nozzleList[i].YPixel = (int)Math.Round(temp);
                temp = nozzleList[i].YPhysicalReverse * vDPI;
                nozzleList[i].YPixelReverse = (int)Math.Round(temp);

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
            System.Threading.Monitor.Exit(datumLock);
        }

        protected virtual void PrepForHeadLoads()
        {
            // Missing lines are padded with blank ones, while lines beyond nozzleCount are kept.
            if (lines.Count < nozzleCount)
            {
                int fillRemainder = nozzleCount - lines.Count;
                if (fillRemainder > 0)
                {
                    for (int i = fillRemainder; i > 0; i--)
                    {
                        lines.Add(new ColorLine(inkColor));
                    }
                }
            }

            // Emptied so that chunks from this pass are not appended to the previous swath.
            swath.Clear();
            Helper.MatchColorLineWidths(lines);
        }

        protected virtual void TransposeHeadLoads(int longestLineLength, int horizontalInterlace, int interlaceSkipStart)
        {
            ColorLine line = null;
            byte[] lineData = null;
            if (lines != null)
            {
                int lineCount = lines.Count;
                List<byte> bytes = new List<byte>();

                // A non-positive interlace is treated as 1, meaning no horizontal skipping.
                if (horizontalInterlace <= 0)
                {
                    horizontalInterlace = 1;
                }

                // Each column is bpp bytes wide; with bpp 1, interlace 2 and skip start 1, columns
                // 1, 3, 5 and so on are read.
                int bytesPerSkip = bpp * horizontalInterlace;
                int startByteIndex = bpp * interlaceSkipStart;
                int i = 0, j = 0, k = 0;

                try
                {
                    for (i = startByteIndex; i < longestLineLength; i += bytesPerSkip)
                    {
                        bytes.Clear();
                        for (j = 0; j < lineCount; j++)
                        {
                            line = lines[j];
                            lineData = line.LineData;
                            for (k = 0; k < bpp; k++)
                            {
                                int addr = i + k;
                                // Bytes past the end of a shorter line are padded with zero.
                                if (addr >= lineData.Length)
                                {
                                    bytes.Add(0x00);
                                }
                                else
                                {
                                    bytes.Add(lineData[addr]);
                                }
                            }
                            // Cleared after each line so the diagnostic message only shows a line
                            // and its data if the failure happened while reading them.
                            line = null;
                            lineData = null;
                        }
                        // Each chunk holds lineCount * bpp bytes: one column taken across every
                        // line in list order.
                        this.MakeHeadLoadChunk(bytes.ToArray());
                    }
                }
                catch (Exception e)
                {
                    // Rethrows with the loop indices and sizes in the message and keeps the
                    // original exception as the inner exception.
                    throw new Exception(String.Format("i={0}\nj={1}\nk={2}\nlongestLineLengthInBytes={3}\nlineCount={4}\nskipDistance={5}\nstartByteIndex={6}\nline={7}\nlineData={8}",
                        new object[] { i, j, k, longestLineLength, lineCount, bytesPerSkip, startByteIndex, line, lineData }), e);
                }
            }
        }

        protected virtual void ShiftLinesRight()
        {
            int i;
            int lineCount = lines.Count; //ColumnChunks should = number of logical nozzles
            for (i = 0; i < lineCount; i++)
            {
                // Each line is shifted by its nozzle's forward X pixel offset multiplied by bpp.
                lines[i].ShiftRight(nozzleList[i].XPixel * bpp);
            }
        }

        protected virtual void ShiftLinesLeft()
        {
            int i;
            int lineCount = lines.Count; //ColumnChunks should = number of logical nozzles
            for (i = 0; i < lineCount; i++)
            {
                // Left-shift counterpart of ShiftLinesRight, using the same forward offsets.
                lines[i].ShiftLeft(nozzleList[i].XPixel * bpp);
            }
        }

        protected virtual void ShiftLinesRightReverse()
        {
            int i;
            int lineCount = lines.Count; //ColumnChunks should = number of logical nozzles
            for (i = 0; i < lineCount; i++)
            {
                // Reverse passes use XPixelReverse, which is derived from the reverse datum.
                lines[i].ShiftRight(nozzleList[i].XPixelReverse * bpp);
            }
        }

        protected virtual void ShiftLinesLeftReverse()
        {
            int i;
            int lineCount = lines.Count; //ColumnChunks should = number of logical nozzles
            for (i = 0; i < lineCount; i++)
            {
                // Left-shift counterpart of ShiftLinesRightReverse, using the same reverse
                // offsets.
                lines[i].ShiftLeft(nozzleList[i].XPixelReverse * bpp);
            }
        }

        protected virtual void CalculateHeadloadSize()
        {
            // This is a ceiling division: with bpp 2 there are 4 pixels per byte, and 510 nozzles
            // need (3 + 510) / 4 = 128 bytes.
            pixelsPerByte = 8 / bpp;
            bytesPerLoad = (pixelsPerByte - 1 + nozzleCount) / pixelsPerByte;
        }

        protected virtual void MakeHeadLoadChunk(Byte[] imageData)
        {
            // bpp 3 shares the 4bpp builder; any other bpp falls through the switch and adds no
            // chunk.
            switch (bpp)
            {
                case 1:
                    MakeHeadLoadChunk1Bpp(imageData);
                    break;
                case 2:
                    MakeHeadLoadChunk2Bpp(imageData);
                    break;
                case 3:
                case 4:
                    MakeHeadLoadChunk4Bpp(imageData);
                    break;
            }
        }
    }

    /// <summary>
    /// Still abstract: it only passes both constructor forms through to BasePrinthead.
    /// </summary>
    public abstract class BaseTTecCE2Printhead : BasePrinthead
    {
        public BaseTTecCE2Printhead(int address, string headName, string inkColor, DatumLocation headDatumOffset, double SaberAngle, int bpp)
            : base(address, headName, inkColor, headDatumOffset, SaberAngle, bpp)
        { }

        public BaseTTecCE2Printhead(int address, string headName, string inkColor, DatumLocation headDatumOffset, double SaberAngle)
            : base(address, headName, inkColor, headDatumOffset, SaberAngle)
        { }
    }
}

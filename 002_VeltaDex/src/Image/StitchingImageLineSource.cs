/*
 * Presents several image sources, each optionally repeated horizontally and vertically, as one
 * line source. Each output line is the byte-aligned, side-by-side composite of whichever copies
 * cover that line. Open opens every source, checks that they share one color map and works out the
 * vertical line ranges of each copy. It then builds one placement entry per horizontal copy and
 * sizes the output in lines and bytes. ReadNextLine walks the placement entries for the current
 * line, reads the matching source line and inserts it at its byte offset. Open must run before
 * reading; Dispose empties both lists so the next Open rebuilds everything.
 */
using System;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    public class StitchingImageLineSource : ImageLineSource
    {
        /// <summary>
        /// Placement of one source, given in inches: LeftEdge and the gaps are multiplied by DPI to
        /// get dots. The copy counts are extra copies, so 0 prints the image once.
        /// </summary>
        public struct StitchingInfo
        {
            public string ImagePath;
            public ImageLineSource ImageSource;
            public double LeftEdge;
            public double HorizontalCopyGap;
            public double VerticalCopyGap;
            public double VerticalImageOffset;
            public double VerticalGapDPI;
            public int HorizontalCopies;
            public int VerticalCopies;
        }

        /// <summary>
        /// One horizontal copy of a source: LeftByteEdge is where it goes across the line, and
        /// ValidLineRanges (end-exclusive) are the output lines it covers.
        /// </summary>
        public struct SingleSourceInfo
        {
            public List<Global.LongRange> ValidLineRanges;
            public ImageLineSource LineSource;
            public long SourceLine;
            public long LeftBitEdge;
            public long LeftByteEdge;

            /// <summary>
            /// Gives the copy its own range list, so changing one list does not affect the other;
            /// the source object itself is shared.
            /// </summary>
            public SingleSourceInfo GetCopy()
            {
                SingleSourceInfo info = new SingleSourceInfo();
                info.LineSource = this.LineSource;
                info.SourceLine = this.SourceLine;
                info.LeftBitEdge = this.LeftBitEdge;
                info.LeftByteEdge = this.LeftByteEdge;
                info.ValidLineRanges = new List<Global.LongRange>(this.ValidLineRanges);

                return info;
            }
        }


        public List<StitchingInfo> stitchInfos = new List<StitchingInfo>();

        public List<SingleSourceInfo> sourceInfos = new List<SingleSourceInfo>();

        /// <summary>
        /// Horizontal DPI used to convert placement inches into bits; it is also stored in
        /// hDotsPerInch.
        /// </summary>
        public double hDPI;

        public StitchingImageLineSource(StitchingInfo sourceInfo, double hDPI)
            :this(new StitchingInfo[] {sourceInfo}, hDPI, 1)
        {
        }

        public StitchingImageLineSource(StitchingInfo sourceInfo, double hDPI, int bpp)
            :this(new StitchingInfo[] {sourceInfo}, hDPI, bpp)
        {
        }

        public StitchingImageLineSource(IEnumerable<StitchingInfo> sourceInfos, double hDPI)
            : this(sourceInfos, hDPI, 1)
        {
        }

        /// <summary>
        /// Sources are only recorded here; nothing is opened until Open.
        /// </summary>
        public StitchingImageLineSource(IEnumerable<StitchingInfo> sourceInfos, double hDPI, int bpp)
        {
            this.bpp = bpp;
            this.hDPI = hDPI;
            hDotsPerInch = hDPI;
            stitchInfos.AddRange(sourceInfos);
        }

        /// <summary>
        /// Disposes every non-null source held in either list, then clears both lists and resets
        /// opened so that a later Open starts from scratch.
        /// </summary>
        public override void Dispose()
        {
            foreach (StitchingInfo info in stitchInfos)
            {
                if (info.ImageSource != null)
                {
                    info.ImageSource.Dispose();
                }
            }

            foreach (SingleSourceInfo info1 in sourceInfos)
            {
                if (info1.LineSource != null)
                {
                    info1.LineSource.Dispose();
                }
            }

            stitchInfos.Clear();
            sourceInfos.Clear();
            opened = false;
        }

        private void InitSources()
        {
            foreach (StitchingInfo info in stitchInfos)
            {
                if (info.ImageSource != null)
                {
                    if (!info.ImageSource.Open())
                    {
                        throw new ApplicationException(String.Format("There was an error opening an image: {0}", info.ImageSource.FileName));
                    }
                    // The first opened source supplies the color map; any later map that compares
                    // unequal stops Open with an exception.
                    if (colorMap == null)
                    {
                        colorMap = new VeltaDex.Image.ColorMap(info.ImageSource.GetColorMap());
                    }
                    else if (colorMap != info.ImageSource.GetColorMap())
                    {
                        throw new ApplicationException("Color maps must match in a print.");
                    }
                }
            }
        }

        public override bool Open()
        {
            // A second Open does nothing, so sourceInfos is not appended to twice.
            if (opened)
            {
                return true;    // already opened
            }

            InitSources();

            long stripStartLine;
            long vDotsMax = 0;
            double imageDPI;
            List<Global.LongRange> lineRanges;
            int imageCopyIndex;
            Global.LongRange lineRange;
            long vCopyOffset, vCurrentImageOffset, copyStartLine, copyEndLine;

            foreach (StitchingInfo info in stitchInfos)
            {
                lineRanges = new List<Global.LongRange>();
                imageDPI = info.ImageSource.VerticalDotsPerInch;
                stripStartLine = (long)(info.VerticalImageOffset * imageDPI);
                for (imageCopyIndex = 0; imageCopyIndex <= info.VerticalCopies; imageCopyIndex++)
                {
                    vCopyOffset = (long)(info.VerticalCopyGap * imageDPI * imageCopyIndex);
                    vCurrentImageOffset = info.ImageSource.VerticalDots * imageCopyIndex;
                    copyStartLine = stripStartLine + vCopyOffset + vCurrentImageOffset;
                    copyEndLine = copyStartLine + info.ImageSource.VerticalDots;
                    lineRange = new Global.LongRange(copyStartLine, copyEndLine);
                    if (lineRange.End > vDotsMax)
                    {
                        vDotsMax = lineRange.End;
                    }
                    lineRanges.Add(lineRange);
                }

                sourceInfos.AddRange(BuildSingleSourceInfoList(info, lineRanges));
            }

            // The output height is the furthest range end of any copy.
            vDots = vDotsMax;
            CalculateHDots();
            opened = true;
            return true;
        }

        private void CalculateHDots()
        {
            long maxBits = 0;
            long rightEdge = 0;
            foreach (SingleSourceInfo info in sourceInfos)
            {
                // A copy's right edge in bits is its byte-aligned start plus the source width in
                // bits.
                rightEdge = info.LeftByteEdge * 8 + info.LineSource.HorizontalDots * bpp;
                if (maxBits < rightEdge)
                {
                    maxBits = rightEdge;
                }
            }

            // Rounds up to whole bytes; hDots counts the pixels up to the furthest right edge,
            // including the left offsets.
            hBytes = (int)(maxBits / 8);
            if (maxBits % 8 != 0)
            {
                hBytes++;
            }

            hDots = maxBits / bpp;
        }

        private List<SingleSourceInfo> BuildSingleSourceInfoList(StitchingInfo stitchInfo, List<Global.LongRange> srcLineRanges)
        {
            List<SingleSourceInfo> infoList = new List<SingleSourceInfo>();

            long singleSourceLineBits;
            long singleCopyWithGapBits;
            long stichLeftBitEdge, stichLeftByteEdge;
            long copyGapBits;
            int bpByte = 8 / bpp;
            // Rounds the source width up to whole bytes and expresses it in pixels and bits. For
            // example, 1001 pixels at bpp 1 becomes 126 bytes, which is 1008 pixels or 1008 bits
            // per copy.
            long minSourceByteWidth = (int)((stitchInfo.ImageSource.HorizontalDots + (bpByte - 1)) / bpByte);
            int sourceByteWidth = (int)(minSourceByteWidth * bpByte);
            singleSourceLineBits = sourceByteWidth * bpp;

            // The left edge in bits, rounded up to a whole byte: 1.0 in at 300 dpi and bpp 1 is
            // 300 bits, which becomes byte 38.
            stichLeftBitEdge = (long)(stitchInfo.LeftEdge * hDPI * bpp);
            stichLeftByteEdge = stichLeftBitEdge / 8;
            if (stichLeftBitEdge % 8 != 0)
            {
                stichLeftByteEdge++;
            }
            copyGapBits = (long)(stitchInfo.HorizontalCopyGap * hDPI * bpp);

            // Copies run from 0 to HorizontalCopies, and every copy shares the same vertical
            // ranges.
            for (int copies = 0; copies <= stitchInfo.HorizontalCopies; copies++)
            {
                SingleSourceInfo singleInfo = new SingleSourceInfo();

                singleInfo.ValidLineRanges = new List<Global.LongRange>(srcLineRanges);
                long copyGapOffset = copyGapBits * copies;
                long imageOffset = singleSourceLineBits * copies;
                singleInfo.LineSource = stitchInfo.ImageSource;
                // Each copy moves right by the padded width plus the gap. With the numbers above
                // and a 0.5 in gap (150 bits), copy 1 starts at 304 + 1008 + 150 = 1462 bits,
                // which rounds up to byte 183.
                singleInfo.LeftBitEdge = stichLeftByteEdge * 8 + imageOffset + copyGapOffset;
                singleInfo.LeftByteEdge = singleInfo.LeftBitEdge / 8;
                if (singleInfo.LeftBitEdge % 8 != 0)
                {
                    singleInfo.LeftByteEdge++;
                }

                infoList.Add(singleInfo);
            }

            return infoList;
        }

        public override bool ReadNextLine(out ImageLine imageLine)
        {            
            // Past the last line, the method returns false with a null line and leaves lineIndex
            // unchanged.
            if (lineIndex >= vDots)
            {
                imageLine = null;
                return false;
            }

            ImageLine singleLine;
            ImageLineSource lineSource = null;
            long singleLineIndex;

            // avoid repeated reads of the same image line; remember the last read
            long lastLineIndex = -1;
            // Caches the last line read, only within this call. Horizontal copies of the same
            // source at the same source line reuse it instead of reading again.
            singleLine = null;

            // The line starts at the full output width; each copy is inserted at its byte offset,
            // and parts that no copy covers receive nothing from the sources.
            imageLine = new ImageLine(colorMap);
            imageLine.ResizeLine(hBytes);
            foreach (SingleSourceInfo info in sourceInfos)
            {
                foreach (Global.LongRange range in info.ValidLineRanges)
                {
                    // Ranges are end-exclusive, and the break means only the first matching range
                    // of an entry is used.
                    if (lineIndex >= range.Begin && lineIndex < range.End)
                    {
                        singleLineIndex = lineIndex - range.Begin;
                        // check to avoid repeated reads of the same image line
                        if (lineSource != null && singleLine != null
                            && info.LineSource == lineSource && lastLineIndex == singleLineIndex)
                        {
                            imageLine.InsertLine(singleLine, (int)info.LeftByteEdge, singleLine.LineLength);
                            break;
                        }
                        else if (info.LineSource.ReadLine(singleLineIndex, out singleLine))
                        {
                            imageLine.InsertLine(singleLine, (int)info.LeftByteEdge, singleLine.LineLength);
                            lineSource = info.LineSource;
                            lastLineIndex = singleLineIndex;
                            break;
                        }
                        else
                        {
                            // A failed source read abandons the whole line without advancing
                            // lineIndex, so the next call tries the same line again.
                            imageLine = null;
                            return false;
                        }
                    }
                }
            }

            imageLine.LineNumber = lineIndex;
            lineIndex++;

            return true;
        }

        /// <summary>
        /// Random access: moves the cursor, then reads. Afterwards lineIndex is lineNumber + 1, so
        /// ReadNextLine carries on from there.
        /// </summary>
        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            lineIndex = lineNumber;
            return ReadNextLine(out imageLine);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VeltaDex.Image
{
    /// <summary>
    /// Represents independent sources to be copied and positioned into the print image.
    /// </summary>
    public class StitchingSourceInfo
    {
        /// <summary>
        /// The physical path to the image.
        /// </summary>
        public string ImagePath;
        /// <summary>
        /// The VELVOVOFile represented by the path.
        /// </summary>
        public VELVOVOFile3 ImageFile;
        /// <summary>
        /// An alternate image source range to use in place of a file on disk -- used instead of ImageFile.
        /// </summary>
        public ImageLineSource ImageSource;
        /// <summary>
        /// Horizontal surplus amount.
        /// </summary>
        public double SurplusLeft;
        /// <summary>
        /// Horizontal surplus amount.
        /// </summary>
        public double TrimLeft;
        /// <summary>
        /// Horizontal surplus amount.
        /// </summary>
        public double SurplusRight;
        /// <summary>
        /// Horizontal surplus amount.
        /// </summary>
        public double TrimRight;
        /// <summary>
        /// Vertical surplus amount.
        /// </summary>
        public double SurplusTop;
        /// <summary>
        /// Vertical surplus amount.
        /// </summary>
        public double TrimTop;
        /// <summary>
        /// Vertical surplus amount.
        /// </summary>
        public double SurplusBottom;
        /// <summary>
        /// Vertical surplus amount.
        /// </summary>
        public double TrimBottom;
        /// <summary>
        /// The horizontal offset into the output image at which to put this source.
        /// </summary>
        public double LeftEdge;
        /// <summary>
        /// The vertical offset into the output image at which to put this source.
        /// </summary>
        public double TopEdge;
        /// <summary>
        /// Scale for this image.
        /// </summary>
        public double Scale;
        /// <summary>
        /// Defines total horizontal repetitions of this image.
        /// </summary>
        public int HorizontalCopies;
        /// <summary>
        /// Defines total vertical repetitions of this image.
        /// </summary>
        public int VerticalCopies;
        /// <summary>
        /// Defines the horizontal gap between copies, in inches.
        /// </summary>
        public double HorizontalCopyGap;
        /// <summary>
        /// Defines the vertical gap between copies, in inches.
        /// </summary>
        public double VerticalCopyGap;
        /// <summary>
        /// Defines the DPI used for the vertical copy gap -- essentially DPI of file on disk, though that may not be available.
        /// </summary>
        public double VerticalGapDPI;
        /// <summary>
        /// Defines the vertical offset of the print in inches.
        /// </summary>
        public double VerticalImageOffset;


    }

    public class StitchingSourceInfoComparer : IComparer<StitchingSourceInfo>
    {
        StitchingSortDirection sortDirection;
        public StitchingSourceInfoComparer(StitchingSortDirection direction)
        {
            sortDirection = direction;
        }

        #region IComparer<StitchingSourceInfo> Members

        /// <summary>
        /// Orders by LeftEdge only; Descending swaps the operands.
        /// </summary>
        public int Compare(StitchingSourceInfo x, StitchingSourceInfo y)
        {
            if (sortDirection == StitchingSortDirection.Ascending)
                return x.LeftEdge.CompareTo(y.LeftEdge);
            else
                return y.LeftEdge.CompareTo(x.LeftEdge);
        }

        #endregion
    }
    
    /// <summary>
    /// Implementing class for input buffers that take data from multiple sources and arrange them within a single image.
    /// </summary>
    public class VELVOVOFileStitchingImageLineSource : ImageLineSource
    {

        #region protected variables
        /// <summary>
        /// The list of sources and their basic locations.
        /// </summary>
        private List<StitchingSourceInfo> sourceInfo;

        protected struct SingleSourceInfo
        {
            public string ImagePath;
            public VELVOVOFile3 ImageFile;
            public ImageLineSource ImageSource;
            public long StartingSourceLine;
            public long SourceLine;
            public long LeftPixelEdge;
            public long LeftByteEdge;
            public long VerticalGapLines;
            public long VerticalGapLineCounter;
            public int VerticalCopies;
            public SingleSourceInfo GetCopy()
            {
                SingleSourceInfo copy = new SingleSourceInfo
                {
                    ImagePath = ImagePath,
                    ImageFile = ImageFile,
                    ImageSource = ImageSource,
                    StartingSourceLine = StartingSourceLine,
                    SourceLine = SourceLine,
                    LeftPixelEdge = LeftPixelEdge,
                    LeftByteEdge = LeftByteEdge,
                    VerticalGapLines = VerticalGapLines,
                    VerticalGapLineCounter = VerticalGapLineCounter,
                    VerticalCopies = VerticalCopies
                };
                return copy;
            }
        };

        /// <summary>
        /// This is where the sources are actually found.
        /// </summary>
        private List<SingleSourceInfo> individualImages;
        /// <summary>
        /// Sources are keyed by ImagePath, so all tiles from one path read through one source by
        /// explicit line number.
        /// </summary>
        private Dictionary<string, ImageLineSource> sources;

        /// <summary>
        /// Information about the sources supplied to us.
        /// </summary>
        private double hDPI;

        #endregion

        #region implementation
        /// <summary>
        /// Constructor for a single source at one bit per pixel.
        /// </summary>
        /// <param name="source">The image source and its placement.</param>
        /// <param name="hDPI">The horizontal Dot Per Inch resolution of the image source.</param>
        public VELVOVOFileStitchingImageLineSource(StitchingSourceInfo source, double hDPI)
            : this(source, hDPI, 1)
        {
        }

        /// <summary>
        /// Constructor. Updates the lines of data from the individual VELVOVO file image queues.
        /// </summary>
        /// <param name="source">The image source and its placement.</param>
        /// <param name="hDPI">The horizontal Dot Per Inch resolution of the image source.</param>
        /// <param name="bpp">Bits per pixel.</param>
        public VELVOVOFileStitchingImageLineSource(StitchingSourceInfo source, double hDPI, int bpp)
        {
            sourceInfo = new List<StitchingSourceInfo>();
            sourceInfo.Add(source);

            this.sources = new Dictionary<string, ImageLineSource>();
            this.individualImages = new List<SingleSourceInfo>();
            this.hDPI = hDPI;
            this.hDotsPerInch = hDPI;
            this.bpp = bpp;
            
        }



        /// <summary>
        /// Constructor. Updates the lines of data from the individual VELVOVO file image queues.
        /// </summary>
        /// <param name="sourceList">The list of image sources and their placements.</param>
        /// <param name="hDPI">The horizontal Dot Per Inch resolution of all the image sources. All images must have the same resolution. Assumption: all source images have the same vDPI.</param>
        public VELVOVOFileStitchingImageLineSource(IEnumerable<StitchingSourceInfo> sourceList, double hDPI)
        {
            this.sourceInfo = new List<StitchingSourceInfo>(sourceList);
            this.sources = new Dictionary<string, ImageLineSource>();
            this.individualImages = new List<SingleSourceInfo>();
            this.hDPI = hDPI;
            this.hDotsPerInch = hDPI;
            this.bpp = 1;
        }

        public VELVOVOFileStitchingImageLineSource(IEnumerable<StitchingSourceInfo> sourceList, double hDPI, int bpp)
        {

            this.sourceInfo = new List<StitchingSourceInfo>(sourceList);
            this.sources = new Dictionary<string, ImageLineSource>();
            this.individualImages = new List<SingleSourceInfo>();
            this.hDPI = hDPI;
            this.hDotsPerInch = hDPI;
            this.bpp = bpp;
        }

        public override void Dispose()
        {
            foreach (ImageLineSource img in sources.Values)
            {
                img.Dispose();
            }
            this.sources.Clear();
            this.sourceInfo.Clear();
        }

        public override bool Open()
        {
            int pixelsPerByte = 8 / this.bpp;

            if (this.opened)
                return true;

            InitSources();

            //Initialize the individual images
            {
                for (int imageIndex = 0; imageIndex < sourceInfo.Count; imageIndex++)
                {
                    long sourceWidthPixels = sources[sourceInfo[imageIndex].ImagePath].HorizontalDots * this.bpp;
                    double vDPI = sources[sourceInfo[imageIndex].ImagePath].VerticalDotsPerInch;

                    SingleSourceInfo si = new SingleSourceInfo();
                    si.ImagePath = sourceInfo[imageIndex].ImagePath;

                    // Edges are measured in bits (dots × bpp). They round up to a whole byte so
                    // that a tile starts on a byte boundary at or right of the requested position.
                    // LeftEdge 1.5 in at 300 DPI and 2 bpp gives 900 bits, which is 112.5 bytes,
                    // so byte 113.
                    si.LeftPixelEdge = (int)(sourceInfo[imageIndex].LeftEdge * this.hDPI * this.bpp);
                    si.LeftByteEdge = si.LeftPixelEdge / 8;
                    if (si.LeftPixelEdge % 8 != 0)
                        si.LeftByteEdge += 1;

                    si.StartingSourceLine = (long)(sourceInfo[imageIndex].VerticalImageOffset * vDPI);
                    si.SourceLine = si.StartingSourceLine;

                    // Gap lines use VerticalGapDPI rather than the source's vertical DPI: 0.25 in
                    // at 400 gives 100 lines.
                    si.VerticalGapLines = (long)(sourceInfo[imageIndex].VerticalCopyGap * sourceInfo[imageIndex].VerticalGapDPI);

                    si.VerticalGapLineCounter = si.VerticalGapLines;
                    si.VerticalCopies = sourceInfo[imageIndex].VerticalCopies;

                    // An offset equal to VerticalDots passes this check; only one beyond it
                    // throws.
                    if (si.SourceLine > sources[si.ImagePath].VerticalDots)
                        throw new IndexOutOfRangeException(string.Format("Offset for image {0} is beyond the end of the file.", sources[si.ImagePath].FileName));

                    individualImages.Add(si);

                    if (sourceInfo[imageIndex].HorizontalCopies > 0)
                    {
                        // HorizontalCopies entries are added in addition to the base tile, so a
                        // value of 2 yields three tiles.
                        for (int copyIndex = 0; copyIndex < sourceInfo[imageIndex].HorizontalCopies; copyIndex++)
                        {
                            SingleSourceInfo copy = si.GetCopy();
                            // Each horizontal copy is placed after the previous entry's
                            // byte-rounded edge, in bits. Example at 2 bpp and hDPI 300: previous
                            // edge byte 113 is 904 bits; adding a 200-bit width and a gap of 0.1
                            // in × 300 × 2 = 60 gives 1164 bits, which rounds up to byte 146.
                            copy.LeftPixelEdge = individualImages[individualImages.Count - 1].LeftByteEdge * 8 + sourceWidthPixels +  //pixel offset of previous image plus the pixel width of base image
                                (int)(sourceInfo[imageIndex].HorizontalCopyGap * this.hDPI * this.bpp);
                            copy.LeftByteEdge = copy.LeftPixelEdge / 8;
                            if (copy.LeftPixelEdge % 8 != 0)
                                copy.LeftByteEdge += 1;

                            individualImages.Add(copy);
                        }
                    }
                }          
            }

            // These must run after individualImages is filled, since both read source sizes and
            // tile edges.
            CalculateOutputHDots();
            CalculateOutputVDots();
            

            this.opened = true;
            return true;
        }

        private void CalculateOutputHDots()
        {
            long rightPixel;

            long maxRightPixel = 0;
            for (int i = 0; i < individualImages.Count; i++)
            {
                rightPixel = sources[individualImages[i].ImagePath].HorizontalDots * this.bpp +
                    individualImages[i].LeftByteEdge*8;
                if (maxRightPixel < rightPixel)
                    maxRightPixel = rightPixel;
            }

            // Width rounds up to whole bytes: a rightmost edge of 1364 bits gives 171 bytes, and
            // hDots is 682 at 2 bpp.
            this.hBytes = (int)(maxRightPixel / 8); // divide by 8 to get bytes
            if (maxRightPixel % 8 != 0)
                this.hBytes++;
            
            this.hDots = (maxRightPixel / this.bpp);
            
        }

        private void CalculateOutputVDots()
        {
            long imageHeight;
            long imageInternalGap;
            long maxBottomEdge = 0;

            foreach (StitchingSourceInfo imageInfo in sourceInfo)
            {
                imageHeight = sources[imageInfo.ImagePath].VerticalDots;
                double vDPI = sources[imageInfo.ImagePath].VerticalDotsPerInch;
                // Height is counted as the base plus VerticalCopies more, with one gap per copy.
                // For 1000 lines, 2 copies and a 100-line gap: 3000 + 200 = 3200. Each source's
                // full VerticalDots is used.
                imageInternalGap = ((long)(imageInfo.VerticalCopyGap * imageInfo.VerticalGapDPI * imageInfo.VerticalCopies));
                long bottomEdge = imageHeight * (imageInfo.VerticalCopies + 1) + imageInternalGap;

                if (maxBottomEdge < bottomEdge)
                    maxBottomEdge = bottomEdge;
            }

            this.vDots = maxBottomEdge;
        }

        /// <summary>
        /// Initializes sources.
        /// </summary>
        private void InitSources()
        {
            // Sorting by LeftEdge puts individualImages in left-to-right order. The sort reorders
            // sourceInfo itself.
            this.sourceInfo.Sort(new StitchingSourceInfoComparer(StitchingSortDirection.Ascending));
            //Get a list of sources
            foreach (StitchingSourceInfo imageInfo in sourceInfo)
            {
                // Entries that share an ImagePath share one source object, which is opened once.
                if (!this.sources.ContainsKey(imageInfo.ImagePath))
                {                    
                    if (imageInfo.ImageSource != null || File.Exists(imageInfo.ImagePath))
                    {
                        // The ImageFile object is wrapped, not the path. A null ImageFile makes
                        // that constructor throw. When ImageSource is given, the path serves only
                        // as the dictionary key and is not checked on disk.
                        if (imageInfo.ImageSource == null)
                            this.sources.Add(imageInfo.ImagePath, new VELVOVOFileImageLineSource(imageInfo.ImageFile, false));
                        else
                            this.sources.Add(imageInfo.ImagePath, imageInfo.ImageSource);
                    }                    
                    else
                        throw new FileNotFoundException("Image not found.", imageInfo.ImagePath);
                }
            }

            foreach (ImageLineSource imgSrc in sources.Values)
            {
                if (!imgSrc.Open())
                    throw new ApplicationException("There was an error opening an image: " + imgSrc.FileName);

                // The first source opened supplies the output color map; every later source must
                // compare equal to it, or Open throws.
                if (this.colorMap == null)
                {
                    this.colorMap = new ColorMap(imgSrc.GetColorMap());
                }
                else if (this.colorMap != imgSrc.GetColorMap())
                    throw new ApplicationException("Color maps must match in a print.");
            }
        }        

        #region ImageLineSource Members
        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool ReadNextLine(out ImageLine imageLine)
        {
            bool val;
            int tilesPastEOF;
            List<ImageLine> lines = new List<ImageLine>();

            tilesPastEOF = 0;

            for (int iIndex = 0; iIndex < individualImages.Count; iIndex++)
            {               
                SingleSourceInfo iInfo = individualImages[iIndex];
                ImageLineSource src = sources[iInfo.ImagePath];
                ImageLine iLine;

                val = src.ReadLine(iInfo.SourceLine, out iLine);
                if (!val)
                {
                    if ((iInfo.VerticalCopies <= 0))
                    {
                        tilesPastEOF += 1;
                    }
                    else
                    {
                        // Once past the end of its source, a tile waits out the gap first. With
                        // VerticalGapLines 3, three calls decrement the counter 3, 2, 1 to 0, and
                        // the fourth call restarts the copy at StartingSourceLine.
                        if (iInfo.VerticalGapLineCounter <= 0)
                        {
                            iInfo.VerticalGapLineCounter = iInfo.VerticalGapLines;
                            iInfo.SourceLine = iInfo.StartingSourceLine;
                            iInfo.VerticalCopies -= 1;

                            // The restart read's result is not checked.
                            src.ReadLine(iInfo.SourceLine, out iLine);
                            iInfo.SourceLine++;
                        }
                        else
                        {
                            iInfo.VerticalGapLineCounter += -1;
                        }
                    }
                }
                else
                {
                    iInfo.SourceLine++;

                }

                // SingleSourceInfo is a struct, so the updated counters must be written back into
                // the list or they are lost.
                individualImages[iIndex] = iInfo;
                lines.Add(iLine);
            } 

            //Stitch the data from individual images together into a single line for this print.
            imageLine = StitchLines(lines);
            
            // Stitched data is built even when the read reports false at or past vDots. The
            // stitched line number is the index before this increment.
            if (this.lineIndex >= this.vDots)
                val = false;
            else
            {
                val = true;
                this.lineIndex++;
            }

            return val;
        }

        private ImageLine StitchLines(List<ImageLine> lines)
        {
            ImageLine stitchResult = new ImageLine(this.colorMap); 

            // The output spans the full width. Tiles are inserted at their byte edges in
            // individualImages order, which matches the order of lines, and null lines are left
            // blank.
            stitchResult.ResizeLine(this.hBytes);
            for (int i = 0; i < lines.Count; i++)
            {
                SingleSourceInfo info = individualImages[i];
                if (lines[i] != null)
                    stitchResult.InsertLine(lines[i], (int)info.LeftByteEdge, lines[i].LineLength);
            }

            stitchResult.LineNumber = this.lineIndex;

            return stitchResult;
        }
        #endregion
        #endregion
    }
}

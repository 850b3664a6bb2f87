using System;
using VeltaDex.Global;

namespace VeltaDex.Image
{
    /// <summary>
    /// Constrains an image line source to a limited range of lines.
    /// </summary>
    public class LineConstrainedImageLineSource : ImageLineSource
    {
        /// <summary>
        /// The line source being constrained.
        /// </summary>
        protected ImageLineSource lineSource;
        /// <summary>
        /// The first line of the range.
        /// </summary>
        protected long firstLine;
        /// <summary>
        /// The last line of the range.
        /// </summary>
        protected long lastLine;

        /// <summary>
        /// Works with the firstline and lastline in boundary mode; if the index provided to the ReadLine function is
        /// before the firstline, firstline+index length is used instead. If the index is after the lastline,
        /// index-(lastline-firstline) is used instead.
        /// </summary>
        protected int constrainLength;

        /// <summary>
        /// Zero-parameter constructor is deactivated.
        /// </summary>
        private LineConstrainedImageLineSource() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="source">The line source's data to be constrained.</param>
        /// <param name="firstLine">The first accessible line in the source.</param>
        /// <param name="lastLine">The last accessible line in the source.</param>
        public LineConstrainedImageLineSource(ImageLineSource source, long firstLine, long lastLine)
        {
            lineSource = source;
            this.firstLine = firstLine;
            this.lastLine = lastLine;

            // Sequential reading starts at the first line of the range.
            this.lineIndex = firstLine;

            // The range is inclusive at both ends, so firstLine 100 and lastLine 199 give 100
            // lines. Both wrap loops step by this amount.
            this.constrainLength = (int)(lastLine + 1 - firstLine);
        }

        /// <summary>
        /// Open this reader.
        /// </summary>
        /// <returns></returns>
        public override bool Open()
        {
            // Metadata is copied and opened is set only when the wrapped source opens. On failure,
            // all fields keep their earlier values.
            bool val = this.lineSource.Open();
            if (val)
            {
                colorMap = lineSource.GetColorMap();
                fileName = lineSource.FileName;
                filePath = lineSource.FilePath;
                isMaskFile = lineSource.IsMaskFile;
                hDotsPerInch = lineSource.HorizontalDotsPerInch;
                vDotsPerInch = lineSource.VerticalDotsPerInch;
                hDots = lineSource.HorizontalDots;
                vDots = lineSource.VerticalDots;
                hBytes = (int)lineSource.LineLengthBytes;
                bpp = lineSource.BitsPerPixel;
                sourceSizeBytes = lineSource.SourceSizeBytes;
                preview = lineSource.Preview;
                opened = true;
            }
            return val;
        }

        public override void Dispose() { lineSource.Dispose(); opened = false; }

        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            // lineNumber counts from the start of the range, so 0 reads firstLine. Out-of-range
            // values wrap by whole range lengths: for range 100..199, lineNumber 130 gives 230,
            // which wraps to 130, and lineNumber -5 gives 95, which wraps to 195.
            this.lineIndex = lineNumber + firstLine;
            while (this.lineIndex < firstLine)
                this.lineIndex += this.constrainLength;

            while (this.lineIndex > this.lastLine)
                this.lineIndex -= this.constrainLength;

            // lineIndex is not advanced here, so a ReadNextLine that follows reads this same line
            // again.
            bool result = this.lineSource.ReadLine(this.lineIndex, out imageLine);
            
            return result;
        }

        public override bool ReadNextLine(out ImageLine imageLine)
        {
            while (this.lineIndex < this.firstLine)
                this.lineIndex += this.constrainLength;

            while (this.lineIndex > this.lastLine)
                this.lineIndex -= this.constrainLength;

            bool result = this.lineSource.ReadLine(this.lineIndex, out imageLine);
            // The index advances even when the read fails.
            this.lineIndex += 1;

            return result;
        }
    }

    /// <summary>
    /// Defines a range of lines to be used as a mask phase.
    /// </summary>
    public struct MaskPhase
    {
        /// <summary>
        /// First line of the range.
        /// </summary>
        public long FirstLine;
        /// <summary>
        /// Last line of the input range.
        /// </summary>
        public long LastLine;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="last"></param>
        public MaskPhase(long first, long last)
        {
            FirstLine = first;
            LastLine = last;
        }
    }

    /// <summary>
    /// Holds one line cache per mask phase. Each cache reads only its phase's line range of a
    /// common source.
    /// </summary>
    public class PhaseMaskCollection
    {
        /// <summary>
        /// The phases defined by the ranges.
        /// </summary>
        private System.Collections.Generic.List<ImageCache> phases;
        /// <summary>
        /// All phase caches get the same size. The parameterless constructor uses 5000 lines.
        /// </summary>
        private readonly int cacheSize;
        /// <summary>
        /// Constructor.
        /// </summary>
        public PhaseMaskCollection() : this(5000) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cacheSize">The number of lines to store in the cache.</param>
        public PhaseMaskCollection(int cacheSize)
        {
            this.cacheSize = cacheSize;
            phases = new System.Collections.Generic.List<ImageCache>();
        }

        /// <summary>
        /// Sets up the phases to be monitored and their caches.
        /// </summary>
        /// <param name="source">The image line source.</param>
        /// <param name="phaseRanges">Each phase's range boundaries.</param>
        public void SetPhases(ImageLineSource source, System.Collections.Generic.IEnumerable<MaskPhase> phaseRanges)
        { SetPhases(source, phaseRanges, false); }

        public void SetPhases(ImageLineSource source, System.Collections.Generic.IEnumerable<MaskPhase> phaseRanges, bool reversed)
        {
            // Earlier phases are released and removed first, so each call replaces the phase list
            // rather than appending to it.
            Close();

            ImageCache cache;
            foreach (MaskPhase range in phaseRanges)
            {
                if (!reversed)
                    cache = new ImageCache(cacheSize);
                else
                    cache = new VerticalReverseImageCache(cacheSize, new LongRange(range.FirstLine, range.LastLine));

                // Every phase wraps the same source instance, so opening or disposing any phase's
                // wrapper acts on that one shared source.
                cache.SetDataSource(new LineConstrainedImageLineSource(source, range.FirstLine, range.LastLine));
                phases.Add(cache);
            }
        }

        /// <summary>
        /// Fills the caches with data to prepend.
        /// </summary>
        /// <param name="prependLines">Number of lines of data to store.</param>
        public void InitPhases(int prependLines)
        {
            foreach (ImageCache cache in phases)
            {
                // Each cache is emptied before prefilling, so every phase starts from the same
                // state.
                cache.ClearCache();
                cache.CacheLines(prependLines);
            }
        }

        /// <summary>
        /// Sees to it that all caches have a minimum memory occupation.
        /// </summary>
        /// <param name="retireLines">Number of lines to keep cached.</param>
        public void UpdatePhases(int retireLines)
        {
            for (int p = 0; p < phases.Count; p++)
            {
                phases[p].RetireLines(retireLines);
            }
        }

        /// <summary>
        /// Clears all phases.
        /// </summary>
        public void Close()
        {
            foreach (ImageCache cache in phases)
            {
                // Caches are emptied before their sources are cleared, and the list is emptied
                // last.
                cache.ClearCache();
                cache.ClearDataSource();
            }
            this.phases.Clear();
        }

        /// <summary>
        /// Gets one of the phase caches by index; null if out of bounds.
        /// </summary>
        /// <param name="phaseIndex">The phase to answer for.</param>
        public ImageCache this[int phaseIndex]
        {
            get
            {
                // Only indices at or past the end give null. A negative index reaches the List
                // indexer, which throws ArgumentOutOfRangeException.
                if (phaseIndex >= phases.Count)
                    return null;
                else
                    return phases[phaseIndex];
            }
        }

        /// <summary>
        /// The number of phases defined in the collection.
        /// </summary>
        public int NumberOfPhases
        { get { return phases.Count; } }

    }
}

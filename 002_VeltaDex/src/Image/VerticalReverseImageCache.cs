using VeltaDex.Global;

namespace VeltaDex.Image
{
    /// <summary>
    /// Caches the lines of a range from the last to the first, wrapping around to the last again,
    /// as a reverse pass meets them.
    /// </summary>
    public class VerticalReverseImageCache : ImageCache
    {
        private LongRange range;

        public VerticalReverseImageCache(int linesToCache, LongRange range)
            : base(linesToCache)
        {
            this.range = range;
        }

        /// <summary>
        /// The source numbers its lines from the start of the range, as a
        /// LineConstrainedImageLineSource does.
        /// </summary>
        public override bool SetDataSource(ImageLineSource imageSource)
        {
            return base.SetDataSource(new ReverseRangeSource(imageSource, range.Height + 1));
        }

        private class ReverseRangeSource : ImageLineSource
        {
            private ImageLineSource lineSource;
            private long rangeLines;

            public ReverseRangeSource(ImageLineSource source, long rangeLines)
            {
                this.lineSource = source;
                this.rangeLines = rangeLines;
            }

            public override void Dispose()
            {
                lineSource.Dispose();
            }

            public override bool Open()
            {
                opened = lineSource.Open();
                if (opened)
                {
                    CopyMetadata(lineSource);
                }
                return opened;
            }

            public override bool ReadNextLine(out ImageLine imageLine)
            {
                return ReadLine((int)(rangeLines - 1 - lineIndex++ % rangeLines), out imageLine);
            }

            public override bool ReadLine(int lineNumber, out ImageLine imageLine)
            {
                return lineSource.ReadLine(lineNumber, out imageLine);
            }
        }
    }
}

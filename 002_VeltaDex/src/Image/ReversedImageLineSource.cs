/*
 * Presents the wrapped source's lines bottom to top. Open starts lineIndex at the source's last
 * line, and each ReadNextLine reads that source line, renumbers it from the top and steps
 * lineIndex down by one. ReadLine maps the requested output number onto the source index and then
 * reads through ReadNextLine. Once lineIndex falls below zero, or the source read fails, reads
 * return false with a null line.
 */
namespace VeltaDex.Image
{
    public class ReversedImageLineSource : ImageLineSource
    {
        protected ImageLineSource lineSource;

        public ReversedImageLineSource(ImageLineSource source)
        {
            this.lineSource = source;
        }

        public override void Dispose()
        {
            if (lineSource != null)
                lineSource.Dispose();
            
            this.opened = false;
        }

        public override bool Open()
        {
            if (this.opened)
                return true;

            if (this.lineSource.Open())
            {
                CopyMetadata(lineSource);
                // The first read returns the source's last line.
                this.lineIndex = this.vDots - 1;
                this.opened = true;
                return true;
            }
            else
                return false;

        }

        public override bool ReadNextLine(out ImageLine imageLine)
        {
            if ((this.lineIndex >= 0) && (lineSource.ReadLine(this.lineIndex, out imageLine)))
            {
                imageLine.LineNumber = this.vDots - 1 - this.lineIndex;
                this.lineIndex -= 1;
                return true;
            }
            else
            {
                imageLine = null;
                return false;
            }
        }

        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            // For lineNumber 0 with vDots 100 this sets index 99, and the following ReadNextLine
            // reads index 98.
            this.lineIndex = this.vDots - 1 - lineNumber;
            return ReadNextLine(out imageLine);
        }
    }
}

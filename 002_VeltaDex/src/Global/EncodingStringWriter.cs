using System.IO;
using System.Text;

namespace VeltaDex.Global
{
    /// <summary>
    /// A StringWriter that reports the given encoding, so an XML declaration written through it
    /// names that encoding instead of UTF-16.
    /// </summary>
    public class EncodingStringWriter : StringWriter
    {
        private readonly Encoding encoding;

        public EncodingStringWriter(StringBuilder builder, Encoding encoding)
            : base(builder)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return encoding; }
        }
    }
}

/*
 * Extends XmlTextReader with an Encoding that callers store through SetEncoding and read back
 * unchanged.
 */
using System.Text;
using System.Xml;

namespace VeltaDex.Global
{
  public class XmlEncodingReader : XmlTextReader
  {
    private Encoding encoding;
    public void SetEncoding(Encoding encoding)
    {
      this.encoding = encoding;
    }
    public Encoding Encoding
    {
      get { return this.encoding; }
    }
  }
}

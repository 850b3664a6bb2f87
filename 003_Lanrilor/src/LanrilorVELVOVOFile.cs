using System.Xml.XPath;
using System.IO;

namespace Lanrilor
{
    /// <summary>
    /// extends VELVOVOFile3 to get Ink Usage info and get header signature
    /// </summary>
    public class LanrilorVELVOVOFile : VeltaDex.Image.VELVOVOFile3
    {
        protected string inkusageXML;

        /// <summary>
        /// constructor -- same as VELVOVOFile3
        /// </summary>
        /// <param name="path">full path to new or existing image file</param>
        /// <param name="mode">open mode -- create, open</param>
        /// <param name="access">read, write or read/write</param>
        /// <param name="fileStartOffset">offset to image data</param>
        public LanrilorVELVOVOFile(string path, FileMode mode, FileAccess access, long fileStartOffset)
            : base(path, mode, access, fileStartOffset)
        {
        }

        /// <summary>
        /// extract header info and find Ink Usage info
        /// </summary>
        protected override void ExtractHeaderInfo()
        {
            base.ExtractHeaderInfo();
            // This runs after the base has read the header, because it parses headerText as XML. A
            // header that is not well-formed XML throws here.
            XPathDocument document = new XPathDocument(new StringReader(headerText));
            XPathNavigator navigator = document.CreateNavigator();

            // This finds the first inkusage element that has an element parent. With no match,
            // InkUsageXML is an empty string, never null.
            XPathNavigator elem = navigator.SelectSingleNode(@"//*/inkusage");
            if (elem != null)
            {
                inkusageXML = elem.OuterXml;
            }
            else
            {
                inkusageXML = "";
            }
        }
        /// <summary>
        /// return Ink Usage XML text
        /// </summary>
        public string InkUsageXML
        {
            get { return inkusageXML; }
        }
    }
}

/*
 * Loads printhead definitions at construction time. It reads HeadsConfiguration.xml from the
 * executable's folder, turns each //Heads/add element into a HeadElement, and collects them in the
 * HeadsSection that HeadConfiguration exposes to Carriage. Any failure while opening or parsing is
 * rethrown as a plain Exception that carries the original message.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;
using System.IO;

namespace Lanrilor
{
    public class PrintheadConfiguration
    {
        #region Fields
        HeadsSection headConfig;
        #endregion

        public PrintheadConfiguration()
        {
            this.InitHeadConfiguration();
        }
        private void InitHeadConfiguration()
        {
            try
            {
                #region Open main configuration file
                this.headConfig = new HeadsSection();
                this.headConfig.Heads = new HeadCollection();
                // The path is built from the executable's directory, not from the working
                // directory.
                string path = Path.GetDirectoryName(Application.ExecutablePath) + "\\HeadsConfiguration.xml";
                XPathDocument document = new XPathDocument(path);
                XPathNavigator navigator = document.CreateNavigator();
                // Elements are added in document order, which becomes the head order in Carriage.
                XPathNodeIterator it = navigator.Select("//Heads/add");
                while(it.MoveNext())
                {
                    HeadElement element = new HeadElement();
                    XPathNavigator current = it.Current;

                    element.ID = current.GetAttribute("id", current.NamespaceURI);
                    element.Color = current.GetAttribute("color", current.NamespaceURI);
                    // GetAttribute returns an empty string for a missing attribute, which makes
                    // Convert throw a FormatException for numeric fields, while a missing id or
                    // color is stored as empty. With invariant culture, a decimal value such as
                    // 1.5 must use a period.
                    element.HeadAddress = Convert.ToInt32(current.GetAttribute("headAddress", current.NamespaceURI), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    element.HeadDatumX = Convert.ToDouble(current.GetAttribute("headDatumX", current.NamespaceURI), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    element.HeadDatumXReverse = Convert.ToDouble(current.GetAttribute("headDatumXReverse", current.NamespaceURI), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    element.HeadDatumY = Convert.ToDouble(current.GetAttribute("headDatumY", current.NamespaceURI), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    element.HeadDatumYReverse = Convert.ToDouble(current.GetAttribute("headDatumYReverse", current.NamespaceURI), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    element.SaberAngle = Convert.ToDouble(current.GetAttribute("saberAngle", current.NamespaceURI), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    element.CANAddress = Convert.ToInt32(current.GetAttribute("CANAddress", current.NamespaceURI), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    this.headConfig.Heads.Add(element);
                }                
                #endregion
            }
            catch(Exception e)
            {
                // Only the message is kept; the caught exception is not attached as an inner
                // exception.
                throw new Exception("Fail to parse head configuration - " + e.Message);
            }
        }

        public HeadsSection HeadConfiguration
        {
            get { return this.headConfig; }
        }
    }
}

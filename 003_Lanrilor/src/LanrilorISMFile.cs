/*
 * Exposes print settings stored with an image file. On first use, GUISettings parses the
 * "PrintSettings" XML text from extrasCollection into a RipSettings value and caches it. Quality
 * and PrintCopies derive their text from that cached value, while WhiteDensity and the scale
 * properties return fixed text.
 */
using System;
using VeltaDex.Image;
using System.Xml.XPath;
using System.Globalization;
using System.IO;

namespace Lanrilor
{
    public class LanrilorISMFile : VELVOVOMultifile
    {
        #region RipSettings structure
        /// <summary>
        /// A value type, so GUISettings hands out a copy and changes made by a caller never reach
        /// the cached rSettings.
        /// </summary>
        public struct RipSettings
        {
            public int numberOfCopies;
            public int dotSize;
            public double hdpi;
            public double vdpi;
            public int passes;
            public string mediaType;
            public bool biDirectional;
            public bool imageBackground;

            // underbase settings
            public bool underbase;
            public int underbaseDotSize;
            public double underbaseHdpi;
            public double underbaseVdpi;
            public int underbasePasses;
        };
        #endregion

        /// <summary>
        /// Cached settings and whether they have been read; only GUISettings writes them.
        /// </summary>
        RipSettings rSettings;
        bool ripSettingsSet;

        /// <summary>
        /// Opens an existing VeltaDex file name must be entered.		
        /// </summary>
        /// <param name="file">The full pathname of an existing VeltaDex file</param>
        public LanrilorISMFile(string file) : base(file)
        {
        }

        public string ImageName
        {
            get { return imageName; }
        }
        public string Quality
        {
            get
            {
                // Only these three exact pairs are named, so 1200x600, for example, gives
                // "Unknown". Reading this triggers the GUISettings parse.
                if (GUISettings.hdpi == 600 && GUISettings.vdpi == 300)
                    return "Speed";
                if (GUISettings.hdpi == 600 && GUISettings.vdpi == 600)
                    return "Normal";
                if (GUISettings.hdpi == 1200 && GUISettings.vdpi == 1200)
                    return "Fine";
                return "Unknown";
            }
        }
        /// <summary>
        /// Constant values, not read from the file.
        /// </summary>
        public string WhiteDensity { get { return "100"; } }
        public string XScale { get { return "1"; } }
        public string YScale { get { return "1"; } }
        public string PrintCopies { get { return GUISettings.numberOfCopies.ToString(); } }
        public RipSettings GUISettings {
            get 
            {
                // Each element is found with //, so its first match anywhere in the document is
                // used, and numbers are parsed with invariant formatting. If an element is
                // missing, SelectSingleNode returns null and .Value throws before the flag is set,
                // so the next access parses again.
                if (!ripSettingsSet)
                {
                    string printSettings;
                    if (this.extrasCollection.TryGetValue("PrintSettings", out printSettings))
                    {
                        XPathDocument document = new XPathDocument(new StringReader(printSettings));
                        XPathNavigator navigator = document.CreateNavigator();
                        string str;

                        str = navigator.SelectSingleNode("//DotSize").Value;
                        rSettings.dotSize = Convert.ToInt32(str, NumberFormatInfo.InvariantInfo);

                        str = navigator.SelectSingleNode("//BiDirectional").Value;
                        // Nonzero means true here, whereas imageBackground below is true only when
                        // its value is 0.
                        rSettings.biDirectional = (Convert.ToInt32(str, NumberFormatInfo.InvariantInfo) > 0);

                        str = navigator.SelectSingleNode("//MediaType").Value;
                        rSettings.mediaType = str;

                        str = navigator.SelectSingleNode("//ImageBackground").Value;
                        rSettings.imageBackground = (Convert.ToInt32(str, NumberFormatInfo.InvariantInfo)==0);

                        str = navigator.SelectSingleNode("//Resolution/Horiz/Value").Value;
                        rSettings.hdpi = Convert.ToDouble(str, NumberFormatInfo.InvariantInfo);

                        str = navigator.SelectSingleNode("//Resolution/Vert/Value").Value;
                        rSettings.vdpi = Convert.ToDouble(str, NumberFormatInfo.InvariantInfo);

                        str = navigator.SelectSingleNode("//ColorPasses").Value;
                        rSettings.passes = Convert.ToInt32(str, NumberFormatInfo.InvariantInfo);

                        str = navigator.SelectSingleNode("//NumberOfCopies").Value;
                        rSettings.numberOfCopies = Convert.ToInt32(str, NumberFormatInfo.InvariantInfo);

                        // underbase parameters
                        str = navigator.SelectSingleNode("//GenerateUnderbase").Value;
                        rSettings.underbase = (Convert.ToInt32(str, NumberFormatInfo.InvariantInfo) > 0);
                        // Underbase values are read only when GenerateUnderbase is nonzero;
                        // otherwise the else branch stores 3, 300, 300 and 1.
                        if (rSettings.underbase)
                        {
                            str = navigator.SelectSingleNode("//UnderbaseDotSize").Value;
                            rSettings.underbaseDotSize = Convert.ToInt32(str, NumberFormatInfo.InvariantInfo);

                            str = navigator.SelectSingleNode("//UnderbaseResolution/Horiz/Value").Value;
                            rSettings.underbaseHdpi = Convert.ToDouble(str, NumberFormatInfo.InvariantInfo);

                            str = navigator.SelectSingleNode("//UnderbaseResolution/Vert/Value").Value;
                            rSettings.underbaseVdpi = Convert.ToDouble(str, NumberFormatInfo.InvariantInfo);

                            str = navigator.SelectSingleNode("//UnderbasePasses").Value;
                            rSettings.underbasePasses = Convert.ToInt32(str, NumberFormatInfo.InvariantInfo);
                        }
                        else
                        {
                            // default in case used for underbase
                            rSettings.underbaseDotSize = 3;
                            rSettings.underbaseHdpi = 300;
                            rSettings.underbaseVdpi = 300;
                            rSettings.underbasePasses = 1;
                        }

                    }
                    // Also set when no PrintSettings entry exists, which leaves rSettings at its
                    // default of zeros, false and null.
                    ripSettingsSet = true;
                }
                return rSettings;
            }

        }
    }
}

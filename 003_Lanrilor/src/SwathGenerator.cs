/*
 * Turns a job file into a stream of typed, length-prefixed blocks for a printer. The constructor
 * loads every print mode from PrintModes.xml next to the executable. StartData records the job
 * path and the first-layer flag, and SendData then reads the job. On the first layer SendData
 * sends one packet with the settings and a preview. For each layer it then sends a layer-settings
 * block and one swath block per pass, handing each packet to TransferData and reporting a
 * percentage through Progress. Both events need a handler attached before SendData, since SendData
 * raises them directly.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

using VeltaDex.Global;
using VeltaDex.Image;
using CppTypes;

namespace Lanrilor
{
    /// <summary>
    /// Each value is written as a one-byte tag at the start of a block. A 32-bit length and then
    /// the payload follow it.
    /// </summary>
    public enum BLOCK_TYPE
    {
        USER_SETTINGS = 1,
        PRINT_SETTINGS = 2,
        IMAGE_PREVIEW = 3,
        LAYER_SETTINGS = 4,
        SWATH_DATA = 5
    }

    /*
     * SetProgressCallbackDelegate
     */

    public delegate void SetProgressCallbackDelegate(double percent);

    /*
     * TransferDataCallbackDelegate
     */

    public delegate bool TransferDataCallbackDelegate(byte[] data, int dataLength);

    /*
     * SwathGenerator
     */

    public class SwathGenerator
    {
        /*
         * Events
         */

        public event SetProgressCallbackDelegate Progress;
        /// <summary>
        /// A handler receives the current packet bytes and their count. Returning false makes
        /// SendData stop and return false.
        /// </summary>
        public event TransferDataCallbackDelegate TransferData;

        /*
         * Local Data
         */

        private Carriage carriage;
        /// <summary>
        /// Filled once by InitPrintModes in file order. FindPrintmodeByInfo returns the first entry
        /// that matches, so an earlier duplicate hides a later one.
        /// </summary>
        private List<PrintMode> printModes;
        /// <summary>
        /// Set only by StartData and read by SendData, so StartData must run first.
        /// </summary>
        private string ajpFile;
        /// <summary>
        /// Chooses whether SendData sends the header packet. It also chooses the dot size in
        /// ConstructLayerSettings.
        /// </summary>
        private bool firstLayer;

        /*
         * PrintMode ---
         */

        private void InitPrintModes()
        {
            // Reads PrintMode elements one after another until Deserialize returns null. Any
            // failure, including a missing file, is rethrown as a new Exception that carries only
            // the original message text.
            XmlReader xmlReader;
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();

            System.IO.FileStream fsPrintModeFile = null;

            String exePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            String printModesPath = exePath + @"\PrintModes.xml";

            try
            {
                fsPrintModeFile = new System.IO.FileStream(printModesPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                xmlReaderSettings.IgnoreComments = true;
                xmlReaderSettings.IgnoreWhitespace = true;
                // Fragment conformance lets the file hold several PrintMode root elements in a row
                // instead of one enclosing document element.
                xmlReaderSettings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
                xmlReader = XmlReader.Create(fsPrintModeFile, xmlReaderSettings);

                XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PrintMode));

                printModes = new List<PrintMode>();

                PrintMode printMode = (PrintMode)serializer.Deserialize(xmlReader);

                while (printMode != null)
                {
                    // An interlace of zero is stored as 1, so FindPrintmodeByInfo treats such a
                    // mode as interlace 1 when it matches layers.
                    if (printMode.HorizontalInterlace == 0)
                    {
                        printMode.HorizontalInterlace = 1;
                    }

                    printModes.Add(printMode);

                    printMode = (PrintMode)serializer.Deserialize(xmlReader);
                }

                // On success the reader is closed first and then the file stream under it.
                xmlReader.Close();
                fsPrintModeFile.Close();
            }
            catch (Exception ex)
            {
                if (fsPrintModeFile != null)
                {
                    fsPrintModeFile.Close();
                }
                throw new Exception("Print mode paring error - " + ex.Message);
            }
        }

        /*
         * SwathGenerator ---
         */

        public SwathGenerator()
        {
            // A single carriage is built here and reused for every layer of every SendData call;
            // SetDPI and SetActive reconfigure it per layer. InitPrintModes can throw, and then
            // construction fails.
            carriage = new Carriage(new PrintheadConfiguration());

            InitPrintModes();
        }

        public void StartData(string ajpFile, bool firstLayer)
        {
            this.ajpFile = ajpFile;
            this.firstLayer = firstLayer;
        }

        /// <summary>
        /// Returns false if the job file does not open or a transfer is refused. Returns true once
        /// all layers are processed. Errors from layer lookup or mask setup propagate, after the
        /// finally block disposes the layers and the job file.
        /// </summary>
        public bool SendData()
        {
            LanrilorISMFile ism;

            ism = new LanrilorISMFile(ajpFile);
            ism.Open();

            if (ism.IsOpen)
            {
                // A single buffer is reused for every packet. After each successful transfer it is
                // rewound and truncated, so the next packet starts empty.
                MemoryStream packet_stm = new MemoryStream();
                BinaryWriter packet = new BinaryWriter(packet_stm);

                if (firstLayer)
                {
                    // The settings are sent as UTF-8, each led by its length in bytes.
                    byte[] user_settings = Encoding.UTF8.GetBytes(ConstructUserSettings(ism));
                    byte[] print_settings = Encoding.UTF8.GetBytes(ConstructPrintSettings(ism));

                    // The header packet holds three blocks in order: user settings, print settings
                    // and preview. They go out together in one TransferData call.
                    packet.Write((byte)BLOCK_TYPE.USER_SETTINGS);
                    packet.Write((Int32)user_settings.Length);
                    packet.Write(user_settings);

                    packet.Write((byte)BLOCK_TYPE.PRINT_SETTINGS);
                    packet.Write((Int32)print_settings.Length);
                    packet.Write(print_settings);

                    MemoryStream preview_stm = ConstructPreview(ism);

                    packet.Write((byte)BLOCK_TYPE.IMAGE_PREVIEW);
                    packet.Write((Int32)preview_stm.Length);
                    // The preview can be zero bytes long when the job has no global preview. The
                    // block is still sent, with a length of 0.
                    packet.Write(preview_stm.ToArray(), 0, (int)preview_stm.Length);

                    // Transfer Block

                    packet.Flush();
                    if (!TransferData(packet_stm.ToArray(), (int)packet_stm.Length))
                    {
                        // If the header is refused, no layers are read.
                        ism.Dispose();
                        return false;
                    }
                    // Both steps are needed: Seek moves the writer back to the start, and
                    // SetLength(0) drops the old bytes so ToArray returns only the new packet.
                    packet.Seek(0, SeekOrigin.Begin);
                    packet_stm.SetLength(0);
                }

                List<LanrilorVELVOVOFile> layers = null;

                try
                {
                    // The try/finally disposes every layer and the job file on every exit: normal
                    // return, refused transfer or exception.
                    layers = ism.GetLayers<LanrilorVELVOVOFile>();

                    int sumSwathsSent = 0;
                    int totalSwathsToSend = 0;

                    for (int i = 0; i < layers.Count; i++)
                    {
                        // The progress total starts as the sum of each layer's line count. Each
                        // layer's prepended blank lines are added only when that layer starts, so
                        // early percentages use a smaller total. For example, two 100-line layers
                        // with 8 prepended lines each give 208, then 216.
                        totalSwathsToSend += (int)layers[i].VerticalDots;
                    }

                    foreach (LanrilorVELVOVOFile isifile in layers)
                    {
                        // Setup the ImageCache

                        ImageCache imageCache = new ImageCache(3072);

                        // A layer whose line source cannot be attached to the cache is skipped. It
                        // sends no blocks and still counts in the progress total.
                        if (imageCache.SetDataSource(new VELVOVOFileImageLineSource(isifile, false)))
                        {
                            PrintMode pmode = null;
                            PhaseMaskCollection phaseMask = null;

                            // The mode must match passes, vertical dpi, direction and interleave
                            // exactly. If nothing matches, SendData throws, and the message lists
                            // the layer's colors.
                            pmode = FindPrintmodeByInfo(isifile.PrintModePasses, isifile.PrintModeVerticalDpi, isifile.PrintModeDirection, isifile.PrintModeInterleave);
                            if (pmode == null) 
                            {
                                throw new Exception(
                                    "Failed to find a printmode for layer with the following colormap\r\n" + String.Join(",", isifile.ColorMap.Colors.ToArray()));
                            }

                            phaseMask = SetupPhaseMask(pmode, isifile.ColorMap);

                            // Control blocks form a chain: each names its successor through
                            // NextControlBlockIndex, starting at index 0.
                            PrintPassControlBlock control = pmode.ControlBlockList[0];

                            totalSwathsToSend += control.PrependedBlankLineCount;

                            // This counts the passes needed to advance past this layer's lines, as
                            // the send loop below does. For example, 100 lines with a steady advance
                            // of 25 gives 4 passes. A block with an advance of 0 or less makes this
                            // loop never end.
                            int pspass = 0;
                            int temp = (int)isifile.VerticalDots + control.PrependedBlankLineCount;
                            while (temp > 0)
                            {
                                pspass++;
                                temp -= control.PostPrintImageAdvance;
                                control = pmode.ControlBlockList[control.NextControlBlockIndex];
                            }

                            // The pass count from the loop above goes into the layer settings as
                            // the swath count.
                            byte[] layer_settings = Encoding.UTF8.GetBytes(ConstructLayerSettings(isifile, pmode, ism, pspass));

                            packet.Write((byte)BLOCK_TYPE.LAYER_SETTINGS);
                            packet.Write(layer_settings.Length);
                            packet.Write(layer_settings);

                            // The counting loop moved along the chain, so control goes back to the
                            // first block before sending.
                            control = pmode.ControlBlockList[0];

                            // The cache and the phase mask both get the first block's prepended
                            // line count, so they start from the same line offset.
                            imageCache.CacheLines(control.PrependedBlankLineCount);

                            if (phaseMask != null)
                            {
                                phaseMask.InitPhases(control.PrependedBlankLineCount);
                            }

                            // setup the carriage and printheads based on the current isifile
                            carriage.SetDPI(isifile.HorizontalDotsPerInch, isifile.VerticalDotsPerInch);
                            carriage.SetActive(isifile.ColorMap);

                            // pspass is reused here as the running pass number, which picks the
                            // mask phase for each pass.
                            pspass = 0;

                            while (imageCache.LinesInCache > 0)
                            {
                                IHeadFillSource hfp;

                                if (phaseMask != null)
                                {
                                    // Passes cycle through the phases. With 4 phases, passes 0 to
                                    // 5 use phases 0, 1, 2, 3, 0, 1.
                                    int maskIndex = pspass % phaseMask.NumberOfPhases;
                                    hfp = new VeltaDex.Image.HeadFillProvider(imageCache, phaseMask[maskIndex]);
                                }
                                else
                                {
                                    hfp = new VeltaDex.Image.HeadFillProvider(imageCache);
                                }

                                // The order matters: data lines are filled from the cache, head
                                // swaths are built from them, and the carriage swath is assembled
                                // from the head swaths.
                                carriage.FillDataLines(hfp);
                                carriage.MakeHeadSwaths(control.PrintReverseFlag);

                                // send data swath to printer
                                int direction;
                                int carriageStart;
                                int numberOfPixels;
                                int carriageDistance;
                                byte[] encodedData;

                                carriage.MakeCarriageSwath(control.PrintReverseFlag, out direction, out carriageStart, out numberOfPixels, out carriageDistance, out encodedData);

                                packet.Write((byte)BLOCK_TYPE.SWATH_DATA);
                                // The length counts the 32 bytes of eight Int32 fields that
                                // follow: flag, prepend count, media advance, direction, start,
                                // pixel count, distance and data length. With 1000 encoded bytes
                                // the length is 1032.
                                packet.Write((int)(encodedData.Length + 32));
                                // The reverse flag is written as a 32-bit integer, with
                                // culture-independent formatting.
                                packet.Write(System.Convert.ToInt32(control.PrintReverseFlag, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                                packet.Write((Int32)control.PrependedBlankLineCount);
                                packet.Write((Int32)control.PostPrintMediaAdvance);

                                packet.Write(direction);
                                packet.Write(carriageStart);
                                packet.Write(numberOfPixels);
                                packet.Write(carriageDistance);

                                packet.Write(encodedData.Length);
                                packet.Write(encodedData, 0, encodedData.Length);

                                // Transfer Block

                                packet.Flush();
                                if (!TransferData(packet_stm.ToArray(), (int)packet_stm.Length))
                                {
                                    // If a swath is refused, the phase mask is closed here. The
                                    // finally block below disposes the layers and the job file.
                                    if (phaseMask != null)
                                    {
                                        phaseMask.Close();
                                    }
                                    return false;
                                }
                                packet.Seek(0, SeekOrigin.Begin);
                                packet_stm.SetLength(0);
                                
                                // Progress counts at most the lines still left in the cache. With
                                // 30 lines left and an advance of 25, it adds 25 on this pass and
                                // 5 on the next.
                                if (imageCache.LinesInCache > control.PostPrintImageAdvance)
                                    sumSwathsSent += control.PostPrintImageAdvance;
                                else
                                    sumSwathsSent += imageCache.LinesInCache;

                                // Retiring the advance's worth of lines shrinks LinesInCache,
                                // which is what ends the loop.
                                imageCache.RetireLines(control.PostPrintImageAdvance);

                                if (phaseMask != null)
                                {
                                    // The mask phases move by the same advance as the cache, so
                                    // they stay aligned with the image lines.
                                    phaseMask.UpdatePhases(control.PostPrintImageAdvance);
                                }

                                Progress(100.0 * sumSwathsSent / totalSwathsToSend);
                                // Moves to the next block in the chain, so each pass can have its
                                // own direction and advance.
                                control = pmode.ControlBlockList[control.NextControlBlockIndex];
                                pspass++;
                            }

                            // The cache is cleared and detached after each layer. Every layer
                            // builds a new cache.
                            imageCache.ClearCache();
                            imageCache.ClearDataSource();

                            if (phaseMask != null)
                            {
                                phaseMask.Close();
                            }
                        }
                    }
                }
                finally
                {
                    if (layers != null)
                    {
                        foreach (LanrilorVELVOVOFile isifile in layers)
                        {
                            isifile.Dispose();
                        }
                    }

                    ism.Dispose();
                }

                // True also covers the case where layers were skipped because their data source
                // could not be attached.
                return true;
            }
            else
                return false;
        }

        /*
         * SetupPhaseMask
         */

        private PhaseMaskCollection SetupPhaseMask(PrintMode pmode, ColorMap colors)
        {
            // Returns null when no mask applies: a single white color, a vertical dpi at or below
            // the minimum, a pass ratio other than 2 or 4, or a missing mask file. Otherwise it
            // returns phases that split the mask file into equal horizontal bands.
            PhaseMaskCollection phaseMask = null;

            // The minimum vertical dpi depends on the carriage count: 300 above 6, otherwise 150.
            int lowestVDPI = (carriage.Count > 6 ? 300 : 150);

            // && binds tighter than ||, so this reads as (one color named white, in any case) or
            // (dpi at or below the minimum).
            if (colors.NumberOfColors == 1 && String.Compare(colors.Colors[0], "white", true) == 0 || pmode.ImageVerticalDPI <= lowestVDPI)
            {
                return null;
            }

            // Integer division. For example, 8 passes at 600 dpi with a minimum of 150 give
            // 600/150 = 4, then 8/4 = 2, so the 2-pass mask is used. A result of 3 matches no file
            // and gives null.
            int passesNeeded = pmode.NumberOfPasses / (int)(pmode.ImageVerticalDPI / lowestVDPI);  // should be 2 or 4

            int maxPhaseVerticalDots = 0;
            string maskFileName = null;

            if (passesNeeded == 2)
            {
                maskFileName = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"//mask_2passes.velvovo";
            }
            else if (passesNeeded == 4)
            {
                maskFileName = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"//mask_4passes.velvovo";
            }

            if (maskFileName != null && File.Exists(maskFileName))
            {
                // need to determine the correct phase values
                VELVOVOFile3 maskFile = new VELVOVOFile3(maskFileName, FileMode.Open, FileAccess.Read);
                int bitsPerPixel;

                // Only the height and bit depth are read here, and the file is disposed right
                // away. The pixel data is read again later through the line sources.
                if (maskFile.Open() == true)
                {
                    // find the height of one phase
                    maxPhaseVerticalDots = (int)(maskFile.VerticalDots / passesNeeded);
                    bitsPerPixel = maskFile.BitsPerPixel;
                    
                    maskFile.Dispose();
                }
                else
                {
                    maskFile.Dispose();
                    throw new Exception("Failed to open mask file " + maskFileName);
                }
                
                // Create the phases, this assumes that the phases are in order
                List<MaskPhase> phaseList = new List<MaskPhase>();

                for (int i = 0; i < passesNeeded; i++ )
                {
                    // Phase ranges are inclusive and follow one another. With 128 lines per phase
                    // they are 0-127, 128-255 and so on.
                    phaseList.Add(new MaskPhase(maxPhaseVerticalDots * i, (maxPhaseVerticalDots * (i+1))-1));
                }

                ImageLineSource source;

                // A 1-bit mask is widened to 2 bits a pixel through a two-entry value table before use.
                // Deeper masks are read as stored.
                if (bitsPerPixel == 1)
                {
                    // scale the mask pixels to 2 bits, as the image data is
                    byte[] colarray = new byte[2];
                    // Index 0 stays 0 and index 1 becomes 0x03, so an unset mask bit maps to 2-bit
                    // zero and a set bit maps to both bits set.
                    colarray[1] = 0x03;

                    source = new UpscaleImageLineSource(new VELVOVOFileImageLineSource(maskFileName, true), 2, colarray);
                }
                else
                {
                    source = new VELVOVOFileImageLineSource(maskFileName, true);
                }

                phaseMask = new PhaseMaskCollection();

                phaseMask.SetPhases(source,phaseList);
            }

            return phaseMask;
        }

        /*
         * FindPrintmodeByInfo ---
         */

        private PrintMode FindPrintmodeByInfo(int passes, double vdpi, PrintDirection direction, int horizontalInterlace)
        {
            foreach (PrintMode pm in printModes)
            {
                if (pm.NumberOfPasses == passes && pm.ImageVerticalDPI == vdpi && pm.Direction == direction && pm.HorizontalInterlace == horizontalInterlace)
                {
                    return pm;
                }
            }

            return null;
        }

        /*
         * ConstructPreview
         */

        private MemoryStream ConstructPreview(LanrilorISMFile ismfile)
        {
            // Writes the preview as a BMP. Without a preview the stream is empty but not null, so
            // the caller can always read its length.
            MemoryStream ms = new MemoryStream();

            if (ismfile.GlobalPreview != null)
            {
                ismfile.GlobalPreview.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            }

            return ms;
        }

        /*
         * ConstructLayerSettings ---
         */

        private string ConstructLayerSettings(LanrilorVELVOVOFile isifile, PrintMode pmode, LanrilorISMFile ismfile, int swathCount)
        {
            int dotsize;

            // firstLayer is the StartData flag, not the layer's position. Every layer sent in a
            // first-layer call uses the underbase dot size when underbase is enabled.
            if (firstLayer && ismfile.GUISettings.underbase == true)
            {
                dotsize = ismfile.GUISettings.underbaseDotSize;
            
            }
            else
            {
                dotsize = ismfile.GUISettings.dotSize;
            }

            StringBuilder retSTB = new StringBuilder();
            retSTB.Append("<LayerSettings>");
            // The mode name and values are inserted as they are. Only ConstructUserSettings
            // escapes its text.
            retSTB.Append("<PrintModeName>" + pmode.Name + "</PrintModeName>");
            retSTB.Append("<hdpi>" + isifile.HorizontalDotsPerInch.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</hdpi>");
            retSTB.Append("<vdpi>" + isifile.VerticalDotsPerInch.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</vdpi>");
            retSTB.Append("<hdots>" + isifile.HorizontalDots.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</hdots>");
            retSTB.Append("<vdots>" + isifile.VerticalDots.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</vdots>");
            retSTB.Append("<colors>" + String.Join(",",isifile.ColorMap.Colors.ToArray()) + "</colors>");
            retSTB.Append("<waveforms>");

            foreach(string head in isifile.ColorMap.Colors)
            {
                // One waveform element per color, all with the same dot size.
                retSTB.AppendFormat("<waveform head=\"{0}\" value=\"{1}\"/>",head, dotsize);
            }

            retSTB.Append("</waveforms>");

            retSTB.Append("<swathcount>" + swathCount.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</swathcount>");

            // The ink usage XML is inserted as it is, just before the closing tag.
            retSTB.Append(isifile.InkUsageXML);
            retSTB.Append("</LayerSettings>");

            return retSTB.ToString();
        }

        /*
         * ConstructPrintSettings ---
         */

        private string ConstructPrintSettings(LanrilorISMFile ismfile)
        {
            StringBuilder retSTB = new StringBuilder();
            // Numbers are written in invariant culture. Underbase is a bool and is written as True
            // or False.
            LanrilorISMFile.RipSettings gui = ismfile.GUISettings;

            retSTB.Append("<PrintSettings>");
            retSTB.Append("<hdpi>" + gui.hdpi.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</hdpi>");
            retSTB.Append("<vdpi>" + gui.vdpi.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</vdpi>");
            retSTB.Append("<passes>" + gui.passes.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</passes>");
            retSTB.Append("<bidirectional>" + gui.biDirectional.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</bidirectional>");
            retSTB.Append("<underbase>" + gui.underbase.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</underbase>");
            retSTB.Append("<dotsize>" + gui.dotSize.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</dotsize>");
            // The underbase fields are present only when underbase is on.
            if (gui.underbase == true)
            {
                retSTB.Append("<underbase_hdpi>" + gui.underbaseHdpi.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</underbase_hdpi>");
                retSTB.Append("<underbase_vdpi>" + gui.underbaseVdpi.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</underbase_vdpi>");
                retSTB.Append("<underbase_passes>" + gui.underbasePasses.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</underbase_passes>");
                retSTB.Append("<underbase_dotsize>" + gui.underbaseDotSize.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</underbase_dotsize>");
            }

            retSTB.Append("</PrintSettings>");

            return retSTB.ToString();
        }

        /*
         * ConstructUserSettings ---
         */

        private string ConstructUserSettings(LanrilorISMFile ismfile)
        {
            StringBuilder retSTB = new StringBuilder();

            retSTB.Append("<UserSettings>");
            // Escape turns characters such as <, > and & into XML entities, so the image name
            // cannot break the element structure.
            retSTB.Append("<ImageName>" + System.Security.SecurityElement.Escape(ismfile.ImageName) + "</ImageName>");
            // These values are fixed words and digits, so they read the same in any culture.
            retSTB.Append("<Quality>" + ismfile.Quality + "</Quality>");
            retSTB.Append("<WhiteDensity>" + ismfile.WhiteDensity + "</WhiteDensity>");
            retSTB.Append("<XScale>" + ismfile.XScale + "</XScale>");
            retSTB.Append("<YScale>" + ismfile.YScale + "</YScale>");
            retSTB.Append("<Width>" + ismfile.Width.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</Width>");
            retSTB.Append("<Height>" + ismfile.Height.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</Height>");
            retSTB.Append("<PrintCopies>" + ismfile.PrintCopies + "</PrintCopies>");
            retSTB.Append("<XOffset>" + ismfile.XOffset.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</XOffset>");
            retSTB.Append("<YOffset>" + ismfile.YOffset.ToString(CultureInfo.InvariantCulture.NumberFormat) + "</YOffset>");
            retSTB.Append("</UserSettings>");

            return retSTB.ToString();
        }
    }
}

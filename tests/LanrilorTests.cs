/*
 * Runs the host executable end to end on job files built here, then parses the block stream it
 * writes. WriteJob writes a header with XML settings and a BMP preview, and WriteImage appends one
 * raster image per layer. RunHost starts the host under mono on that job and captures its console
 * text, and ReadBlocks splits out.bin into typed blocks. Xml reads settings blocks, and AssertDots
 * rebuilds each head's nozzle dots from a swath body and compares them with Pixel. CopyHost makes
 * a separate host folder when a test needs different or missing XML files beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Lanrilor;
using VeltaDex.Global;
using VeltaDex.Image;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// J1: job files written with the project's own classes, turned into a block stream by the host
    /// example run as a process (it finds PrintModes.xml and HeadsConfiguration.xml beside itself).
    /// </summary>
    public class LanrilorTests : TempFolderTests
    {
        /// <summary>
        /// Describes one image layer of a job. Width defaults to 40 columns and the other values
        /// come from each test's initializer; Dpi sets both the image and the print-mode
        /// resolution.
        /// </summary>
        private class Layer
        {
            public string[] Colors;
            public double Dpi;
            public int Width = 40;
            public int Height;
            public int Passes;
            public PrintDirection Direction;
            public CompressionType Compression;
        }

        /// <summary>
        /// Folder of the test binaries, where the host executable, its assemblies and the shipped
        /// XML files are found by default.
        /// </summary>
        private static readonly string testDir = AppDomain.CurrentDomain.BaseDirectory;

        // 2-bit dots, never blank above line 384 and blank from there on.
        private static int Pixel(int color, int x, int y)
        {
            return y < 384 ? (x + y + color) % 3 + 1 : 0;
        }

        private string WriteJob(string name, params Layer[] layers)
        {
            // Every call uses the same job.ajp, and File.Create truncates it, so a second job in
            // one test replaces the first.
            string path = Path.Combine(dir, "job.ajp");
            // A 4x4 bitmap is saved as BMP so that a real preview follows the header; its byte
            // length is written as previewsize, matching the bytes appended after the header.
            MemoryStream preview = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(4, 4))
            {
                bitmap.Save(preview, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            // The name is pasted into the XML unescaped, so callers pass markup-escaped text.
            // GenerateUnderbase gives underbase True in the print settings, and UnderbaseDotSize 3
            // and DotSize 2 are the waveform values the tests expect.
            string header = "<job><imagename>" + name + "</imagename><version>1</version><hinches>1</hinches><vinches>1</vinches>"
                + "<previewsize>" + preview.Length + "</previewsize><extras><PrintSettings><Settings><DotSize>2</DotSize>"
                + "<BiDirectional>1</BiDirectional><MediaType>plain</MediaType><ImageBackground>0</ImageBackground>"
                + "<Resolution><Horiz><Value>600</Value></Horiz><Vert><Value>600</Value></Vert></Resolution><ColorPasses>4</ColorPasses>"
                + "<NumberOfCopies>1</NumberOfCopies><GenerateUnderbase>1</GenerateUnderbase><UnderbaseDotSize>3</UnderbaseDotSize>"
                + "<UnderbaseResolution><Horiz><Value>300</Value></Horiz><Vert><Value>300</Value></Vert></UnderbaseResolution>"
                + "<UnderbasePasses>2</UnderbasePasses></Settings></PrintSettings></extras></job>";
            using (FileStream fs = File.Create(path))
            {
                // The header uses a single-byte code page, so Café takes one byte per character
                // here, while the host's settings block is read back as UTF-8.
                byte[] bytes = Encoding.GetEncoding("ISO-8859-9").GetBytes(header);
                fs.Write(bytes, 0, bytes.Length);
                preview.WriteTo(fs);
            }
            // Layers are appended in order after the preview, each as its own 2-bit image drawn
            // with Pixel.
            foreach (Layer layer in layers)
            {
                WriteImage(path, layer.Colors, 2, layer, (c, x, y) => Pixel(c, x, y));
            }
            return path;
        }

        // Writes one VELVOVO image at the end of the file: the header, then its lines.
        private static void WriteImage(string path, string[] colors, int bpp, Layer layer, Func<int, int, int, int> pixel)
        {
            // The image starts at the current end of the file, so the job header and earlier
            // layers stay in place; a file that does not exist yet, such as the mask, starts at
            // offset 0.
            long offset = File.Exists(path) ? new FileInfo(path).Length : 0L;
            VELVOVOFile3 file = new VELVOVOFile3(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, new ColorMap(colors), offset);
            file.OpenNoRead();
            file.Version = 8;
            file.Compression = layer.Compression;
            file.BitsPerPixel = bpp;
            file.HorizontalDots = layer.Width;
            file.VerticalDots = layer.Height;
            file.HorizontalDotsPerInch = file.VerticalDotsPerInch = file.PrintModeHorizontalDpi = file.PrintModeVerticalDpi = layer.Dpi;
            file.PrintModePasses = layer.Passes;
            file.PrintModeDirection = layer.Direction;
            file.WriteHeaderToFile();
            for (int y = 0; y < layer.Height; y++)
            {
                // Each image line is built as one byte array per colour, sized by the file's
                // LineLengthBytes.
                byte[][] lines = new byte[colors.Length][];
                for (int c = 0; c < colors.Length; c++)
                {
                    lines[c] = new byte[file.LineLengthBytes];
                    for (int x = 0; x < layer.Width; x++)
                    {
                        // Dots are packed with the high bits first. At 2 bits per pixel, column 5
                        // goes to byte 10/8 = 1 with a shift of 8-2-(10%8) = 4; at 1 bit, column 3
                        // goes to byte 0 with a shift of 4. The OR keeps the other dots that share
                        // the byte.
                        lines[c][x * bpp / 8] |= (byte)(pixel(c, x, y) << (8 - bpp - x * bpp % 8));
                    }
                }
                ImageLine line = new ImageLine();
                line.FillLine(path, y, file.ColorMap, ref lines);
                file.WriteLine(y, line);
            }
            file.Dispose();
        }

        // A copy of the host in its own folder, with the shipped XML files named in xmlFiles.
        private string CopyHost(params string[] xmlFiles)
        {
            // This is a fixed subfolder, and File.Copy does not overwrite files, so a second call
            // in one test needs the folder deleted first.
            string hostDir = Path.Combine(dir, "host");
            Directory.CreateDirectory(hostDir);
            foreach (string file in Directory.GetFiles(testDir))
            {
                string name = Path.GetFileName(file);
                // && binds tighter than ||, so the prefix rule takes every VeltaDex file except
                // the test assembly's own, whatever its extension. XML files come along only when
                // named.
                if (name.StartsWith("LanrilorHost.exe") || name.StartsWith("Lanrilor.dll") || name.StartsWith("VeltaDex.") && !name.StartsWith("VeltaDex.Tests") || xmlFiles.Contains(name))
                {
                    File.Copy(file, Path.Combine(hostDir, name));
                }
            }
            return hostDir;
        }

        private string RunHost(string hostDir, string job, params string[] extra)
        {
            // The host path, the job and the fixed output path dir/out.bin are quoted. Extra
            // arguments, such as false, go in unquoted.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(hostDir, "LanrilorHost.exe") + "\" \"" + job + "\" \""
                + Path.Combine(dir, "out.bin") + "\" " + string.Join(" ", extra));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // MONO_IOMAP=all makes mono resolve file paths regardless of case and separator style.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Standard output is read to its end before standard error, and the two are joined
                // into one string that the tests search. The exit code is not checked.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // The output file block by block: type byte, Int32 length, body.
        private List<KeyValuePair<BLOCK_TYPE, byte[]>> ReadBlocks()
        {
            List<KeyValuePair<BLOCK_TYPE, byte[]>> blocks = new List<KeyValuePair<BLOCK_TYPE, byte[]>>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(dir, "out.bin"))))
            {
                // Reads blocks until the stream ends. BinaryReader reads the length as a
                // little-endian Int32, and each body is taken whole.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    BLOCK_TYPE type = (BLOCK_TYPE)reader.ReadByte();
                    blocks.Add(new KeyValuePair<BLOCK_TYPE, byte[]>(type, reader.ReadBytes(reader.ReadInt32())));
                }
            }
            return blocks;
        }

        private static XmlDocument Xml(byte[] body)
        {
            XmlDocument document = new XmlDocument();
            // Bodies are decoded as UTF-8, so a settings length counted in characters instead of
            // bytes would shift every later block.
            document.LoadXml(Encoding.UTF8.GetString(body));
            return document;
        }

        // Checks every dot that the head at this address fires in a SWATH_DATA body: nozzle k prints
        // image line lineOf(k) from fire xPixel on; masked-out columns print nothing.
        private static void AssertDots(byte[] body, int address, int xPixel, Layer layer, int color, Func<int, int> lineOf, Func<int, bool> printsColumn = null)
        {
            // The body starts with eight Int32 fields. field[0] is the direction (0 is forward)
            // and field[3] is the fire count. field[4] and field[5] are the fires before and after
            // the loads, field[6] is the unpacked size, and field[7] is the packed size plus 12
            // bytes that follow the fields.
            int[] field = new int[8];
            for (int i = 0; i < 8; i++)
            {
                field[i] = BitConverter.ToInt32(body, 4 * i);
            }
            // Packed data starts after the 32 field bytes and those 12, so 12 comes off field[7].
            byte[] packed = new byte[field[7] - 12];
            Array.Copy(body, 32 + 12, packed, 0, packed.Length);
            byte[] data = new byte[field[6]];
            PackbitsCompression.Decode(data, 0, data.Length, packed, packed.Length);

            // Entries of a 3-byte header (load size, address) and a 48-byte load; the loads were
            // sent from fire field[4] on, or backwards from fire fires - 1 - field[5] in reverse.
            int fires = field[3], sent = 0;
            int[,] dots = new int[fires, 192];
            for (int at = 0; at < data.Length; at += 51)
            {
                if (data[at + 2] == address)
                {
                    // With 10 fires and field[5] = 2, a reverse swath places its loads at fires 7,
                    // 6, 5 and so on. A forward swath with field[4] = 2 places them at 2, 3, 4.
                    int fire = field[0] == 0 ? field[4] + sent : fires - 1 - field[5] - sent;
                    for (int k = 0; k < 192; k++)
                    {
                        // Each load byte holds four nozzles, high bits first: nozzle 5 is in byte
                        // 1 at shift 6 - 1*2 = 4.
                        dots[fire, k] = (data[at + 3 + k / 4] >> (6 - k % 4 * 2)) & 3;
                    }
                    sent++;
                }
            }
            // Leading blanks, sent loads and trailing blanks must together cover every fire
            // exactly once.
            Assert.Equal(fires, field[4] + sent + field[5]);
            // Fire x + xPixel is compared with image column x. Columns past Width, lines outside
            // the image and masked-out columns must all be 0.
            for (int x = 0; x + xPixel < fires; x++)
            {
                for (int k = 0; k < 192; k++)
                {
                    int line = lineOf(k);
                    bool inImage = x < layer.Width && line >= 0 && line < layer.Height && (printsColumn == null || printsColumn(x));
                    Assert.Equal(inImage ? Pixel(color, x, line) : 0, dots[x + xPixel, k]);
                }
            }
        }

        [Fact]
        public void HostTurnsTwoLayerJobIntoBlocks()
        {
            Layer underbase = new Layer { Colors = new[] { "white" }, Dpi = 300, Height = 400, Passes = 2, Compression = CompressionType.PACKBITS };
            Layer colors = new Layer { Colors = new[] { "cyan", "magenta" }, Dpi = 600, Height = 400, Passes = 4, Direction = PrintDirection.Bidirectional };
            string output = RunHost(testDir, WriteJob("Job", underbase, colors));

            List<KeyValuePair<BLOCK_TYPE, byte[]>> blocks = ReadBlocks();
            // Counting the blocks typed below LAYER_SETTINGS shows that no header block appears
            // again later; this depends on the enum order.
            Assert.Equal(new[] { BLOCK_TYPE.USER_SETTINGS, BLOCK_TYPE.PRINT_SETTINGS, BLOCK_TYPE.IMAGE_PREVIEW }, blocks.Take(3).Select(b => b.Key).ToArray());
            Assert.Equal(3, blocks.Count(b => b.Key < BLOCK_TYPE.LAYER_SETTINGS));
            Assert.Equal("Job", Xml(blocks[0].Value).SelectSingleNode("//ImageName").InnerText);
            Assert.Equal("True", Xml(blocks[1].Value).SelectSingleNode("//underbase").InnerText);
            Assert.Equal("BM", Encoding.ASCII.GetString(blocks[2].Value, 0, 2));

            // Each layer's pass count is the number of its swaths; the passes of a mode follow its
            // advances (300 dpi: 1, 383; 600 dpi: 1, 1, 1, 765), and at 300 dpi the last two are blank.
            int[] layerAt = Enumerable.Range(0, blocks.Count).Where(i => blocks[i].Key == BLOCK_TYPE.LAYER_SETTINGS).ToArray();
            Assert.Equal(2, layerAt.Length);
            // Each layer's swath count must equal the number of swath blocks after it, up to the
            // next layer or the end.
            Assert.Equal(layerAt[1] - layerAt[0] - 1, int.Parse(Xml(blocks[layerAt[0]].Value).SelectSingleNode("//swathcount").InnerText));
            Assert.Equal(blocks.Count - layerAt[1] - 1, int.Parse(Xml(blocks[layerAt[1]].Value).SelectSingleNode("//swathcount").InnerText));
            // Waveform 3 matches UnderbaseDotSize in the job header.
            Assert.Equal("3", Xml(blocks[layerAt[0]].Value).SelectSingleNode("//waveform/@value").Value);

            int[] shifts300 = { 0, 1, 384, 385 };
            Assert.Equal(4, layerAt[1] - layerAt[0] - 1);
            for (int pass = 0; pass < 4; pass++)
            {
                // Head address 5 fires the white channel from fire 600 on.
                AssertDots(blocks[layerAt[0] + 1 + pass].Value, 5, 600, underbase, 0, k => shifts300[pass] + 2 * k);
            }
            Assert.Equal(4, blocks.Count - layerAt[1] - 1);
            for (int pass = 0; pass < 4; pass++)
            {
                byte[] body = blocks[layerAt[1] + 1 + pass].Value;
                // The first field alternates 0, 1, 0, 1, so the bidirectional passes reverse on
                // every other swath.
                Assert.Equal(pass % 2, BitConverter.ToInt32(body, 0));
                AssertDots(body, 1, 0, colors, 0, k => pass + 4 * k);
                AssertDots(body, 2, 300, colors, 1, k => pass + 4 * k);
            }

            string[] lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Lines are split on newline only, so a trailing carriage return would stay on the
            // line and fail this equality.
            Assert.Equal("Progress 100", lines.Last(l => l.StartsWith("Progress")));
            Assert.Contains("SendData True", output);
        }

        [Fact]
        public void LaterLayersSendNoHeaderAndTheirOwnDotSize()
        {
            // With false, the settings and preview blocks are left out, so the layer settings come
            // first and carry the waveform of DotSize 2.
            RunHost(testDir, WriteJob("Job", new Layer { Colors = new[] { "black" }, Dpi = 600, Height = 10, Passes = 4 }), "false");

            List<KeyValuePair<BLOCK_TYPE, byte[]>> blocks = ReadBlocks();
            Assert.Equal(BLOCK_TYPE.LAYER_SETTINGS, blocks[0].Key);
            Assert.All(blocks.Skip(1), b => Assert.Equal(BLOCK_TYPE.SWATH_DATA, b.Key));
            Assert.Equal("2", Xml(blocks[0].Value).SelectSingleNode("//waveform/@value").Value);
        }

        [Fact]
        public void SettingsLengthCountsBytesOfNonAsciiName()
        {
            // Café has 4 characters but 5 UTF-8 bytes. A length one byte short would leave a byte
            // that ReadBlocks takes as the next block type, which breaks the sequence checked
            // below.
            RunHost(testDir, WriteJob("Café", new Layer { Colors = new[] { "black" }, Dpi = 600, Height = 10, Passes = 4 }));

            List<KeyValuePair<BLOCK_TYPE, byte[]>> blocks = ReadBlocks();
            Assert.Equal("Café", Xml(blocks[0].Value).SelectSingleNode("//ImageName").InnerText);
            Assert.Equal(new[] { BLOCK_TYPE.PRINT_SETTINGS, BLOCK_TYPE.IMAGE_PREVIEW, BLOCK_TYPE.LAYER_SETTINGS }, blocks.Skip(1).Take(3).Select(b => b.Key).ToArray());

            // A name with an ampersand and angle brackets keeps the user settings well-formed.
            RunHost(testDir, WriteJob("Salt &amp; Pepper &lt;2&gt;", new Layer { Colors = new[] { "black" }, Dpi = 600, Height = 10, Passes = 4 }));
            // The job header holds the name already escaped, so the host must escape it again for
            // this XML to load and read back as plain text.
            Assert.Equal("Salt & Pepper <2>", Xml(ReadBlocks()[0].Value).SelectSingleNode("//ImageName").InnerText);
        }

        [Fact]
        public void NewWaveformRebuildsTheSwathHeader()
        {
            // After the fixed 7 bytes the header carries the waveform: word count doubled, address,
            // then each word low byte first.
            RicohPrinthead head = new RicohPrinthead(3, "cyan", "cyan", new VeltaDex.Head.DatumLocation(), 90, 3);
            head.LoadHeaderWithWaveform = true;
            head.LoadWaveform(new ushort[] { 0x0102 });
            // The single word 0x0102 gives count 2, then address 3 from the constructor, then 0x02
            // and 0x01.
            Assert.Equal(new byte[] { 2, 3, 0x02, 0x01 }, head.GetHeadSwathHeader().Skip(7).ToArray());
            // A second waveform replaces the first instead of being appended: the tail stays four
            // bytes long.
            head.LoadWaveform(new ushort[] { 0x0304 });
            Assert.Equal(new byte[] { 2, 3, 0x04, 0x03 }, head.GetHeadSwathHeader().Skip(7).ToArray());
        }

        [Fact]
        public void LayerWithoutPrintModeNamesItsColours()
        {
            // This colour pair at 3 passes finds no print mode, and the host lists the layer's
            // colours comma-separated on the next line.
            string output = RunHost(testDir, WriteJob("Job", new Layer { Colors = new[] { "cyan", "yellow" }, Dpi = 600, Height = 10, Passes = 3 }));

            Assert.Contains("Failed to find a printmode for layer with the following colormap\r\ncyan,yellow", output);
        }

        [Fact]
        public void MissingConfigurationFilesAreReported()
        {
            string job = WriteJob("Job", new Layer { Colors = new[] { "black" }, Dpi = 600, Height = 10, Passes = 4 });

            // Each host copy keeps only one of the two XML files, so the missing one's error
            // appears in the output.
            Assert.Contains("Fail to parse head configuration - ", RunHost(CopyHost("PrintModes.xml"), job));
            // The folder is deleted first because CopyHost cannot copy over existing files.
            Directory.Delete(Path.Combine(dir, "host"), true);
            Assert.Contains("Print mode paring error - ", RunHost(CopyHost("HeadsConfiguration.xml"), job));
        }

        [Fact]
        public void TwoPassMaskSplitsDotsBetweenPasses()
        {
            // 300 dpi in 4 passes prints each line twice, through the two phases of the mask:
            // 4 lines each, the first printing even columns, the second odd ones.
            string host = CopyHost("PrintModes.xml", "HeadsConfiguration.xml");
            Layer mask = new Layer { Width = 40, Height = 8, Dpi = 300 };
            // Written as a new file beside the host executable, so it starts at offset 0.
            WriteImage(Path.Combine(host, "mask_2passes.velvovo"), new[] { "cyan" }, 1, mask, (c, x, y) => (x + y / 4) % 2 == 0 ? 1 : 0);
            Layer layer = new Layer { Colors = new[] { "cyan" }, Dpi = 300, Height = 200, Passes = 4 };
            RunHost(host, WriteJob("Job", layer));

            // Passes move 1, 192, 1, 190 lines after 193 blank ones.
            List<byte[]> swaths = ReadBlocks().Where(b => b.Key == BLOCK_TYPE.SWATH_DATA).Select(b => b.Value).ToList();
            int[] shifts = { 0, 1, 193, 194 };
            for (int pass = 0; pass < 4; pass++)
            {
                AssertDots(swaths[pass], 1, 0, layer, 0, k => shifts[pass] + 2 * k - 193, x => x % 2 == pass % 2);
            }
        }

        [Fact]
        public void OddAndEvenHeadsPrintTheColourOfTheirName()
        {
            // The heads' inks match no colour of the layer; their names do, once odd or even is cut.
            string host = CopyHost("PrintModes.xml");
            // The head ids differ in case: CyanOdd and cyaneven both come down to cyan once odd or
            // even is cut, while their blue ink matches nothing in the layer.
            File.WriteAllText(Path.Combine(host, "HeadsConfiguration.xml"), "<configuration><Heads>"
                + "<add id=\"CyanOdd\" color=\"blue\" headAddress=\"1\" CANAddress=\"1\" headDatumX=\"0\" headDatumY=\"0\" headDatumXReverse=\"0\" headDatumYReverse=\"0\" saberAngle=\"90\" />"
                + "<add id=\"cyaneven\" color=\"blue\" headAddress=\"2\" CANAddress=\"2\" headDatumX=\"0\" headDatumY=\"0\" headDatumXReverse=\"0\" headDatumYReverse=\"0\" saberAngle=\"90\" />"
                + "<add id=\"magentaodd\" color=\"magenta\" headAddress=\"3\" CANAddress=\"3\" headDatumX=\"0\" headDatumY=\"0\" headDatumXReverse=\"0\" headDatumYReverse=\"0\" saberAngle=\"90\" />"
                + "</Heads></configuration>");
            Layer layer = new Layer { Colors = new[] { "cyan" }, Dpi = 600, Height = 10, Passes = 4 };
            RunHost(host, WriteJob("Job", layer));

            byte[] swath = ReadBlocks().First(b => b.Key == BLOCK_TYPE.SWATH_DATA).Value;
            AssertDots(swath, 1, 0, layer, 0, k => 4 * k);
            AssertDots(swath, 2, 0, layer, 0, k => 4 * k);
        }
    }
}

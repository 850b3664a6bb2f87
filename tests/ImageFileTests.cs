/*
 * Checks that image layer files written through the project's writers read back the same bytes,
 * header values and previews. TempFolderTests gives each test instance a fresh temporary folder
 * and deletes it on Dispose. TestImages builds seeded or patterned line data, fills header fields
 * through Describe and writes each layer by appending it at the current end of the file. Each test
 * writes a file, closes it, reopens it and compares lines, header fields or preview presence.
 * Tests that depend on culture switch the thread culture and restore it in finally.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Lanrilor;
using VeltaDex.Image;
using Xunit;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace VeltaDex.Tests
{
    /// <summary>
    /// A folder of its own for each test's files, removed after the test.
    /// </summary>
    public abstract class TempFolderTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" form gives each test instance its own folder, so tests that run in
        /// parallel never share files.
        /// </summary>
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "VeltaDexTests-" + Guid.NewGuid().ToString("N"));

        protected TempFolderTests()
        {
            Directory.CreateDirectory(dir);
        }

        protected string NewPath(string extension)
        {
            // Every call returns a new name, so several files in one test cannot collide.
            return Path.Combine(dir, Guid.NewGuid().ToString("N") + extension);
        }

        public void Dispose()
        {
            // xUnit creates a new instance for each test and calls Dispose after it, so this
            // recursive delete removes everything that test wrote.
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Writes the files the image tests read, through the project's own writers.
    /// </summary>
    internal static class TestImages
    {

        /// <summary>
        /// data[line][colour][byte]: a pattern, or random bytes for a non-zero seed.
        /// </summary>
        public static byte[][][] Data(int lines, int colors, int bytes, int seed)
        {
            // A fixed seed gives the same bytes on every run; with seed 0 the generator is created
            // but never used.
            Random random = new Random(seed);
            return Enumerable.Range(0, lines).Select(l => Enumerable.Range(0, colors).Select(c => Enumerable.Range(0, bytes)
                .Select(b => seed == 0 ? (byte)(l * 16 + c * 4 + b % 2) : (byte)random.Next(256)).ToArray()).ToArray()).ToArray();
        }

        public static ImageLine Line(string[] colors, byte[][] data)
        {
            ImageLine line = new ImageLine();
            // data is a parameter here, so passing it by ref can replace only this method's copy
            // of the reference, never the caller's.
            line.FillLine("test", 0, colors, ref data);
            return line;
        }

        /// <summary>
        /// A v7 (NONE) or v8 (PACKBITS) layer, at the end of the file when it exists, written line by line.
        /// </summary>
        public static string WriteLayer(string path, CompressionType compression, string[] colors, byte[][][] lines)
        {
            // An existing file's length becomes the new layer's offset, so a second call appends a
            // layer after the first; an offset of 0 creates the file instead.
            long offset = File.Exists(path) ? new FileInfo(path).Length : 0L;
            VELVOVOFile3 file = new VELVOVOFile3(path, offset == 0L ? FileMode.Create : FileMode.Open, FileAccess.ReadWrite, new ColorMap(colors), offset);
            // The header fields are set after OpenNoRead and written before any WriteLine, which
            // is the order every writer in these tests follows.
            file.OpenNoRead();
            Describe(file, compression, lines);
            file.WriteHeaderToFile();
            for (int y = 0; y < lines.Length; y++)
            {
                // Lines are written in order from y = 0.
                file.WriteLine(y, Line(colors, lines[y]));
            }
            file.Dispose();
            return path;
        }

        public static void Describe(VELVOVOFile3 file, CompressionType compression, byte[][][] lines)
        {
            // Version 7 goes with NONE and 8 with any other compression; the multifile test
            // expects 7 for an uncompressed layer.
            file.Version = compression == CompressionType.NONE ? 7d : 8d;
            file.Compression = compression;
            // A width that ends inside the last byte.
            file.HorizontalDots = lines[0][0].Length * 8 - 3;
            file.VerticalDots = lines.Length;
            file.HorizontalDotsPerInch = 8d;
            file.VerticalDotsPerInch = 4d;
            file.PrintModePasses = 2;
            file.PrintModeInterleave = 2;
            // The interleave and test-print values are asserted again after reading back.
            file.TestPrint = true;
        }

        public static byte[] ReadLine(VELVOVOFile3 file, long line, int color, int bytes)
        {
            byte[] buffer = new byte[bytes];
            // The buffer is sized to the requested count and is passed by ref together with that
            // count.
            file.ReadLine(line, color, ref buffer, bytes);
            return buffer;
        }
    }

    public class ImageFileTests : TempFolderTests
    {
        /// <summary>
        /// Line data is given in this order, so colour index 0 is cyan and 1 is black in these
        /// files.
        /// </summary>
        private static readonly string[] Colors = { "cyan", "black" };

        private static VELVOVOFile3 Open(string path, long offset = 0L)
        {
            // The offset lets a reader start at a layer that does not begin at byte 0. A false
            // result from Open fails the test.
            VELVOVOFile3 file = new VELVOVOFile3(path, FileMode.Open, FileAccess.Read, offset);
            Assert.True(file.Open());
            return file;
        }

        [Fact]
        public void LayerFilesReadBackWhatWasWritten()
        {
            // Random bytes: packbits keeps most of them as literal runs.
            byte[][][] lines = TestImages.Data(3, 2, 64, 5);
            // Both layer forms are checked against the same random data.
            foreach (CompressionType compression in new[] { CompressionType.NONE, CompressionType.PACKBITS })
            {
                VELVOVOFile3 file = Open(TestImages.WriteLayer(NewPath(".velvovo"), compression, Colors, lines));
                Assert.Equal(compression, file.Compression);
                Assert.Equal(2, file.PrintModeInterleave);
                Assert.True(file.TestPrint);
                Assert.Equal(lines[2][1], TestImages.ReadLine(file, 2L, 1, 64));
                // A 4-byte partial read must match the start of the full line in both the plain
                // and the packbits layer.
                Assert.Equal(lines[1][1].Take(4), TestImages.ReadLine(file, 1L, 1, 4).Take(4));
                byte data;
                // ReadByte reports 1 byte read; byte 63 is the last one, the byte that the 509-dot
                // width ends inside.
                Assert.Equal(1, file.ReadByte(1L, 1, 63, out data));
                Assert.Equal(lines[1][1][63], data);
                // Each file is closed inside the loop, before the folder is deleted.
                file.Dispose();
            }
        }

        [Fact]
        public void HeaderDoublesReadBackUnderACommaDecimalCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 362.5 as "362,5", so these asserts pass only if the header doubles
            // round-trip regardless of the decimal separator.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                VELVOVOFile3 file = new VELVOVOFile3(NewPath(".velvovo"), FileMode.Create, FileAccess.ReadWrite, new ColorMap(Colors));
                file.OpenNoRead();
                TestImages.Describe(file, CompressionType.NONE, TestImages.Data(1, 2, 4, 0));
                // The chained assignment sets both fields to 362.5.
                file.HorizontalDotsPerInch = file.PrintModeVerticalDpi = 362.5;
                file.HorizontalCopyGap = 0.25;
                file.WriteHeaderToFile();
                file.Dispose();
                VELVOVOFile3 read = Open(file.FilePath);
                Assert.Equal(362.5, read.HorizontalDotsPerInch);
                Assert.Equal(362.5, read.PrintModeVerticalDpi);
                Assert.Equal(0.25, read.HorizontalCopyGap);
                read.Dispose();
            }
            finally
            {
                // The culture is restored even if an assert fails, so later tests on this thread
                // are not affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LegacyFileKeepsItsPreviewAppendsLinesAfterItAndFindsColoursByName()
        {
            string path = NewPath(".velvovo");
            // The subclass supplies its own preview bitmap before WriteImagePreview runs.
            VELVOVOFile2 legacy = new PreviewedLegacyFile(path);
            legacy.Open();
            legacy.ImageName = "x";
            legacy.HorizontalDots = 16;
            legacy.VerticalDots = 2;
            legacy.DotsPerInch = 180;
            legacy.WriteHeaderToFile();
            byte[][][] cmyk = TestImages.Data(2, 4, 2, 0);
            foreach (byte[][] line in cmyk)
            {
                // The four 2-byte colour rows of each line are joined into one 8-byte array in
                // colour order 0 to 3.
                legacy.WriteNextLine(line.SelectMany(b => b).ToArray());
            }
            legacy.WriteImagePreview();
            legacy.Dispose();
            // "VERSION=6\r\n" is 11 bytes and "IMAGE=x\r\n" is 9, so the first 20 bytes must be
            // exactly these two header lines.
            Assert.Equal("VERSION=6\r\nIMAGE=x\r\n", Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 20));
            // The version 6 legacy file is opened with the newer reader class.
            VELVOVOFile3 read = Open(path);
            Assert.Equal(6d, read.Version);
            Assert.NotNull(read.Preview);
            Assert.Equal(cmyk[1][2], TestImages.ReadLine(read, 1L, 2, 2));
            byte[] buffer = new byte[2];
            // The name lookup is given "Black" with a capital letter and must return colour 3's
            // two bytes.
            Assert.Equal(2, read.ReadLine(1L, "Black", ref buffer, 2L));
            Assert.Equal(cmyk[1][3], buffer);
            read.Dispose();
        }

        [Fact]
        public void LowResolutionLegacyLinesAreNarrowedWhenWrittenAndWidenedWhenRead()
        {
            // A 180 dpi line of 256 dots; 90, 45, 22 and 12 dpi files keep one dot of every 2, 4, 8 and 16.
            int[] dpis = { 180, 90, 45, 22, 12 };
            foreach (bool withPreview in new[] { false, true })
            {
                for (int step = 0; step < dpis.Length; step++)
                {
                    // factor is 1, 2, 4, 8 and 16, matching the dpi list.
                    int factor = 1 << step;
                    string path = NewPath(".velvovo");
                    VELVOVOFile file = withPreview ? new VELVOVOFile2(path, FileMode.Create, FileAccess.ReadWrite) : new VELVOVOFile(path, FileMode.Create, FileAccess.ReadWrite);
                    file.Open();
                    file.Version = 5d;
                    // The width is 256, 128, 64, 32 or 16 dots.
                    file.HorizontalDots = 256 / factor;
                    file.VerticalDots = 1;
                    file.DotsPerInch = dpis[step];
                    file.WriteHeaderToFile();
                    file.Dispose();
                    // The file is reopened so the lines are written through an existing header.
                    file = withPreview ? new VELVOVOFile2(path, FileMode.Open, FileAccess.ReadWrite) : new VELVOVOFile(path, FileMode.Open, FileAccess.ReadWrite);
                    Assert.True(file.Open());
                    // Native lines are 32/factor bytes: 32, 16, 8, 4 or 2.
                    byte[][] native = TestImages.Data(1, 4, 32 / factor, 7)[0];
                    // Every line is widened to the full 32 bytes before writing; the writer must
                    // keep one dot of every factor so that ReadNativeLine gives back the native
                    // bytes.
                    file.WriteLineCompress(0, native.Select(bytes => Widen(bytes, factor)).ToList());
                    for (int color = 0; color < 4; color++)
                    {
                        byte[] line = new byte[32];
                        file.ReadLine(0L, color, ref line, 32L);
                        Assert.Equal(Widen(native[color], factor), line);
                        // Assert.Equal also compares lengths, so this passes only if
                        // ReadNativeLine returns through ref an array of 32/factor bytes.
                        file.ReadNativeLine(0, color, ref line, 32L);
                        Assert.Equal(native[color], line);
                    }
                    file.Dispose();
                }
            }
        }

        /// <summary>
        /// Repeats each dot, first dot in the high bit, factor times.
        /// </summary>
        private static byte[] Widen(byte[] native, int factor)
        {
            // The output has factor times as many bytes.
            byte[] wide = new byte[native.Length * factor];
            // Output dot d takes native dot d/factor. For example, with factor 2, output dot 9
            // reads native dot 4 (bit 0x08 of native[0]) and sets bit 0x40 of wide[1].
            for (int dot = 0; dot < wide.Length * 8; dot++)
            {
                if ((native[dot / factor / 8] & (0x80 >> (dot / factor % 8))) != 0)
                {
                    wide[dot / 8] |= (byte)(0x80 >> (dot % 8));
                }
            }
            return wide;
        }

        [Fact]
        public void HeaderCopyAtAnOffsetKeepsThePreviewAndTheLinePlaces()
        {
            byte[][][] lines = TestImages.Data(2, 2, 4, 0);
            string templatePath = NewPath(".velvovo");
            // PreviewLayer sets a preview block size and bitmap, so the template holds a preview
            // block.
            PreviewLayer template = new PreviewLayer(templatePath);
            template.OpenNoRead();
            TestImages.Describe(template, CompressionType.NONE, lines);
            template.WriteHeaderToFile();
            template.WriteImagePreview();
            template.Dispose();
            VELVOVOFile3 source = Open(templatePath);
            string path = NewPath(".velvovo");
            // The 100 zero bytes sit before the copied header, which therefore starts at offset
            // 100.
            File.WriteAllBytes(path, new byte[100]);
            VELVOVOFile3 copy = new VELVOVOFile3(path, FileMode.Open, FileAccess.ReadWrite, 100L);
            copy.CopyHeaderAndPreviewThenOpen(source);
            copy.WriteLine(1L, TestImages.Line(Colors, lines[1]));
            copy.Dispose();
            source.Dispose();

            // The reader must be given the same offset of 100 to find the header.
            VELVOVOFile3 read = Open(path, 100L);
            Assert.NotNull(read.Preview);
            Assert.Equal(lines[1][1], TestImages.ReadLine(read, 1L, 1, 4));
            read.Dispose();
        }

        [Fact]
        public void MultifileGivesItsHeaderPreviewExtrasAndLayers()
        {
            string path = NewPath(".ism");
            MemoryStream preview = new MemoryStream();
            // The BMP bytes of a 4 by 2 bitmap form the global preview, and their length goes into
            // previewsize.
            new Bitmap(4, 2).Save(preview, ImageFormat.Bmp);
            string settings = "<Job><DotSize>2</DotSize><BiDirectional>1</BiDirectional><MediaType>paper</MediaType><ImageBackground>0</ImageBackground>"
                + "<Resolution><Horiz><Value>600</Value></Horiz><Vert><Value>600</Value></Vert></Resolution><ColorPasses>4</ColorPasses>"
                + "<NumberOfCopies>3</NumberOfCopies><GenerateUnderbase>0</GenerateUnderbase></Job>";
            // A field the reader does not know, and a tag that lowercases differently under a Turkish culture.
            string header = "<header><creator>RIP</creator><hInches>4</hInches><vinches>1</vinches><testprint>true</testprint><previewsize>" + preview.Length
                + "</previewsize><extras><PrintSettings>" + settings + "</PrintSettings></extras></header>";
            // The file holds the ASCII header followed by the preview bytes; WriteLayer then
            // appends each layer at the end of the file.
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(header).Concat(preview.ToArray()).ToArray());
            byte[][][] second = TestImages.Data(3, 2, 4, 9);
            // The second layer starts where the packbits layer's last line ends.
            TestImages.WriteLayer(path, CompressionType.PACKBITS, Colors, TestImages.Data(2, 2, 4, 0));
            TestImages.WriteLayer(path, CompressionType.NONE, Colors, second);

            LanrilorISMFile job = new LanrilorISMFile(path);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Only Open runs under tr-TR; job.Width being 4 afterwards shows that the hInches tag
            // was still matched.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                job.Open();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            var layers = job.GetLayers<VELVOVOFile3>();
            Assert.Equal(2, layers.Count);
            // Both appended layers are counted as images.
            Assert.Equal(2, job.ImageCount);
            Assert.Equal(4d, job.Width);
            Assert.True(job.TestPrint);
            Assert.NotNull(job.GlobalPreview);
            // The copy count comes from NumberOfCopies inside the PrintSettings extras.
            Assert.Equal(3, job.GUISettings.numberOfCopies);
            // The second layer is uncompressed, so Describe gave it version 7.
            Assert.Equal(7d, layers[1].Version);
            Assert.Equal(second[2][1], TestImages.ReadLine(layers[1], 2L, 1, 4));
            // The layers are disposed as well as the job.
            layers.ForEach(layer => layer.Dispose());
            job.Dispose();
        }

        /// <summary>
        /// Hands in the preview: libgdiplus cannot SetPixel on the 16-bit bitmap CreateImagePreview draws.
        /// </summary>
        private class PreviewedLegacyFile : VELVOVOFile2
        {
            public PreviewedLegacyFile(string path)
                : base(path, FileMode.Create, FileAccess.ReadWrite)
            {
                // The bitmap is set in the constructor, so it exists before WriteImagePreview.
                imagePreview = new Bitmap(8, 4);
            }
        }

        /// <summary>
        /// A layer writer with a preview block, as a RIP's files have.
        /// </summary>
        private class PreviewLayer : VELVOVOFile3
        {
            public PreviewLayer(string path)
                : base(path, FileMode.Create, FileAccess.ReadWrite, new ColorMap(Colors))
            {
                // A 4096-byte preview block is reserved in the header area.
                previewBlockSize = 4096L;
                imagePreview = new Bitmap(4, 2);
            }
        }
    }
}

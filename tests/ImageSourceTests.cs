/*
 * Checks the line sources that read layer files and wrap one another (reversing, merging,
 * constraining, upscaling and stitching), the caches and phase masks that hold lines, and the
 * zone, tile and wave-mask patterns. Layers are written with TestImages.WriteLayer into each
 * test's own folder. Read fetches one line either by number through ReadLine or by counting
 * ReadNextLine calls, and Cached reads the first lines of a cache. Every source is opened before
 * it is read.
 */
using System.IO;
using System.Linq;
using System.Threading;
using VeltaDex.Image;
using Xunit;

namespace VeltaDex.Tests
{
    public class ImageSourceTests : TempFolderTests
    {
        private static readonly string[] Cyan = { "cyan" };

        private string Layer(string[] colors, byte[][][] lines)
        {
            return TestImages.WriteLayer(NewPath(".velvovo"), CompressionType.NONE, colors, lines);
        }

        private static VELVOVOFileImageLineSource Source(string path, bool mask = false)
        {
            // The mask flag makes the source wrap past its last line, as
            // MaskSourceOverAnOpenedFileWrapsAround shows.
            return new VELVOVOFileImageLineSource(path, mask);
        }

        /// <summary>
        /// Line lineNumber (ReadLine) or, for -count, the count-th line of ReadNextLine.
        /// </summary>
        private static byte[] Read(ImageLineSource source, int lineNumber, string color = "cyan")
        {
            ImageLine line = null;
            // A negative lineNumber runs the loop -lineNumber times, so -3 calls ReadNextLine
            // three times and keeps the third line. A non-negative number skips the loop.
            for (int index = lineNumber; index < 0; index++)
            {
                Assert.True(source.ReadNextLine(out line));
            }
            // Because of short-circuiting, ReadLine is called only when lineNumber is 0 or more.
            Assert.True(lineNumber < 0 || source.ReadLine(lineNumber, out line));
            return line.GetColorLine(color).LineData;
        }

        private static byte[][] Cached(ImageCache cache, int count)
        {
            return Enumerable.Range(0, count).Select(i => cache.GetColorLine(i, "cyan").LineData).ToArray();
        }

        [Fact]
        public void SourcesReadReverseMergeConstrainAndUpscaleLines()
        {
            byte[][][] lines = TestImages.Data(4, 2, 2, 0);
            byte[][][] yellow = TestImages.Data(4, 1, 2, 3);
            string path = Layer(new[] { "cyan", "black" }, lines);
            ImageLineSource[] sources =
            {
                Source(path), new ReversedImageLineSource(Source(path)), new SourceMergingImageLineSource(Source(path), Source(Layer(new[] { "yellow" }, yellow))),
                new LineConstrainedImageLineSource(Source(path), 1, 2), new UpscaleImageLineSource(Source(Layer(Cyan, new[] { new[] { new byte[] { 0xA5 } } }), true), 2, new byte[] { 0, 3 }),
            };
            Assert.All(sources, source => Assert.True(source.Open()));
            Assert.Equal(lines[2][1], Read(sources[0], 2, "black"));
            Assert.Equal(lines[3][0], Read(sources[1], -1));
            // The merged source also exposes the yellow colour of the second layer.
            Assert.Equal(yellow[0][0], Read(sources[2], -1, "yellow"));
            Assert.Equal(lines[1][0], Read(sources[3], -3));
            // 1-bit pixels 1010 0101 become 2-bit 11 00 11 00 | 00 11 00 11.
            Assert.Equal(new byte[] { 0xCC, 0x33 }, Read(sources[4], 0));
            Assert.Equal(2, sources[4].BitsPerPixel);
            // The constrained source keeps 1 bit per pixel and the same source size as the plain
            // source.
            Assert.Equal(new[] { 1UL, sources[0].SourceSizeBytes }, new[] { (ulong)sources[3].BitsPerPixel, sources[3].SourceSizeBytes });
            ImageLine line;
            ImageLineSource merged = new SourceMergingImageLineSource(new ReversedImageLineSource(Source(path)), Source(Layer(new[] { "yellow" }, yellow)));
            Assert.True(merged.Open());
            Assert.False(merged.ReadLine(4, out line));
        }

        [Fact]
        public void CachesPhaseMasksAndHeadFillHoldTheirLines()
        {
            byte[][][] lines = TestImages.Data(4, 1, 2, 0);
            byte[][] cyan = lines.Select(line => line[0]).ToArray();
            string path = Layer(Cyan, lines);
            ImageCache cache = new ImageCache(2);
            Assert.True(cache.SetDataSource(Source(path)));
            cache.BeginCacheLines(0);
            cache.EndCacheLines();
            cache.RetireLines(1);
            Assert.Equal(new[] { cyan[1], cyan[2] }, Cached(cache, 2));

            PhaseMaskCollection phases = new PhaseMaskCollection(3);
            MaskPhase[] ranges = { new MaskPhase(0, 1), new MaskPhase(2, 3) };
            phases.SetPhases(Source(path, true), ranges);
            phases.InitPhases(0);
            Assert.Equal(new[] { cyan[2], cyan[3], cyan[2] }, Cached(phases[1], 3));
            HeadFillProvider fill = new HeadFillProvider(cache, phases[0]);
            Assert.Equal(cyan[1], fill.GetColorLine(0, "cyan").LineData);
            Assert.Equal(cyan[0], fill.GetMaskColorLine(0, "cyan").LineData);
            // With the extra true argument the same phase starts from its other line, giving 3, 2,
            // 3.
            phases.SetPhases(Source(path, true), ranges, true);
            phases.InitPhases(0);
            Assert.Equal(new[] { cyan[3], cyan[2], cyan[3] }, Cached(phases[1], 3));
            phases.Close();
        }

        /// <summary>
        /// Holds the first read of line 2 until the gate opens.
        /// </summary>
        private class GatedSource : VELVOVOFileImageLineSource
        {
            public readonly ManualResetEventSlim Reached = new ManualResetEventSlim(), Gate = new ManualResetEventSlim();

            public GatedSource(string path) : base(path, false) { }

            public override bool ReadNextLine(out ImageLine imageLine)
            {
                if (lineIndex == 2 && !Reached.IsSet)
                {
                    Reached.Set();
                    Gate.Wait(5000);
                }
                return base.ReadNextLine(out imageLine);
            }
        }

        [Fact]
        public void RetiringDuringABackgroundFillWaitsForIt()
        {
            byte[][][] lines = TestImages.Data(8, 1, 2, 0);
            GatedSource source = new GatedSource(Layer(Cyan, lines));
            ImageCache cache = new ImageCache(4);
            Assert.True(cache.SetDataSource(source));
            cache.BeginCacheLines(0);
            Assert.True(source.Reached.Wait(5000));
            Thread retire = new Thread(() => cache.RetireLines(3));
            retire.Start();
            // The pause lets the retiring thread start while the fill is still held.
            Thread.Sleep(200);
            source.Gate.Set();
            cache.EndCacheLines();
            retire.Join();
            Assert.Equal(Enumerable.Range(3, 4).Select(i => lines[i][0]), Cached(cache, 4));
        }

        [Fact]
        public void MaskSourceOverAnOpenedFileWrapsAround()
        {
            byte[][][] lines = TestImages.Data(2, 1, 2, 0);
            // The source is built over a file object that was never opened; Open on the source
            // opens it.
            ImageLineSource mask = new VELVOVOFileImageLineSource(new VELVOVOFile3(Layer(Cyan, lines), FileMode.Open, FileAccess.Read), true);
            Assert.True(mask.Open());
            Assert.Equal(lines[0][0], Read(mask, 2));
        }

        [Fact]
        public void ImageLinesAndCachesKeepTheirLengths()
        {
            ImageLine line = TestImages.Line(Cyan, new[] { new byte[] { 1, 2, 3 } });
            Assert.Equal(3, line.Clone().LineLength);
            // The length stays 3 after ResizeLine(10, 2).
            line.ResizeLine(10, 2);
            Assert.Equal(3, line.LineLength);
            line.InsertLine(TestImages.Line(Cyan, new[] { new byte[] { 9 } }), 3, 1);
            Assert.Equal(4, line.LineLength);
            Assert.Equal(2, line.GetLineFragment(1, 2).LineLength);
            ColorLine missing = new ColorLine("magenta", new byte[] { 7 });
            // A colour the line does not hold comes back as zero bytes, one for each byte of the
            // line's length.
            line.GetColorLine(missing, "magenta");
            Assert.Equal(new byte[4], missing.LineData);
            line.ConvertToGapLine(new ColorMap(Cyan), 5);
            Assert.Equal(5, line.LineLength);

            ImageCache cache = new ImageCache(4);
            // The same line is added twice; after one is retired, one remains.
            cache.AddLines(new[] { line, line });
            cache.RetireLines(1);
            Assert.Equal(1, cache.LinesInCache);
        }

        [Fact]
        public void StitchersPlaceSourcesAndTheirCopies()
        {
            byte[][][] lines = TestImages.Data(2, 1, 1, 0);
            string path = Layer(Cyan, lines);
            byte last = lines[1][0][0];
            StitchingImageLineSource.StitchingInfo info = new StitchingImageLineSource.StitchingInfo { ImageSource = Source(path), HorizontalCopies = 1, VerticalCopies = 1 };
            ImageLineSource stitched = new StitchingImageLineSource(info, 8d);
            Assert.True(stitched.Open());
            // One horizontal and one vertical copy double the 2 lines to 4, and each line holds
            // its byte twice.
            Assert.Equal(4L, stitched.VerticalDots);
            Assert.Equal(new[] { last, last }, Read(stitched, 3));

            StitchingSourceInfo source = new StitchingSourceInfo { ImagePath = path, ImageFile = new VELVOVOFile3(path, FileMode.Open, FileAccess.Read), HorizontalCopies = 1, VerticalCopies = 1 };
            stitched = new VELVOVOFileStitchingImageLineSource(source, 8d);
            Assert.True(stitched.Open());
            Assert.Equal(4L, stitched.VerticalDots);
            Assert.Equal(new[] { last, last }, Read(stitched, -4));

            // An in-memory source with no file, its copy after a one-line gap.
            source = new StitchingSourceInfo { ImagePath = "reversed", ImageSource = new ReversedImageLineSource(Source(path)), VerticalCopies = 1, VerticalCopyGap = 0.25, VerticalGapDPI = 4 };
            stitched = new VELVOVOFileStitchingImageLineSource(source, 8d);
            Assert.True(stitched.Open());
            Assert.Equal(new byte[1], Read(stitched, -3));
            // The next read continues the same source: the copy's first line, which is the
            // reversed image's last line.
            Assert.Equal(new[] { last }, Read(stitched, -1));
        }

        [Fact]
        public void FileStitcherPlacesEachSourcesCopiesWithItsOwnGap()
        {
            byte[][][] first = TestImages.Data(2, 1, 1, 0), second = TestImages.Data(2, 1, 1, 7);
            string firstPath = Layer(Cyan, first), secondPath = Layer(Cyan, second);
            StitchingSourceInfo[] sources =
            {
                new StitchingSourceInfo { ImagePath = firstPath, ImageFile = new VELVOVOFile3(firstPath, FileMode.Open, FileAccess.Read), HorizontalCopies = 2, VerticalCopies = 1, VerticalCopyGap = 0.5, VerticalGapDPI = 2 },
                new StitchingSourceInfo { ImagePath = secondPath, ImageFile = new VELVOVOFile3(secondPath, FileMode.Open, FileAccess.Read), LeftEdge = 4, HorizontalCopies = 1, VerticalCopies = 1, VerticalCopyGap = 0.5, VerticalGapDPI = 4 },
            };
            ImageLineSource stitched = new VELVOVOFileStitchingImageLineSource(sources, 8d);
            Assert.True(stitched.Open());
            // Line 4: the first source's second copy at its line 1, the second's after its 2-line gap.
            byte a = first[1][0][0], b = second[0][0][0];
            // HorizontalCopies 2 gives three bytes of the first source, then a zero byte up to
            // LeftEdge 4, then the second source and its copy.
            Assert.Equal(new byte[] { a, a, a, 0, b, b }, Read(stitched, -5));
        }

        private static int[] ActiveNozzles(StitchWaveMask.MaskType type)
        {
            StitchWaveMask wave = StitchWaveMask.GetWaveMask(16, 1, type, 4, 64);
            // For each of the 64 positions, counts how many wave masks have that bit set, high bit
            // first.
            return Enumerable.Range(0, 64).Select(position => wave.WaveMasks.Count(mask => (mask[position / 8] & (0x80 >> position % 8)) != 0)).ToArray();
        }

        [Fact]
        public void ZonesTilesAndWaveMasksBuildTheirPatterns()
        {
            BasicZone solid = new BasicZone("solid", 2, 2);
            // INVERT turns the blank zone into all ones, so its lines read 0xFF.
            solid.INVERT();
            TileZone band = new TileZone("band", 0, 3);
            band.AddSubZone(solid);
            band.AddSubZone(new BasicZone("blank", 2, 2));
            Tile tile = new Tile("tile", 2, 5);
            tile.AddZone(band);
            ColorLine line;
            Assert.Equal(1, tile.GetTileColorLine(1, out line));
            Assert.Equal(new byte[] { 0xFF, 0xFF }, line.LineData);
            tile.GetTileColorLine(2, out line);
            Assert.True(line.IsBlank());
            // Every position must be set in exactly 12 masks.
            Assert.All(ActiveNozzles(StitchWaveMask.MaskType.SineWave), count => Assert.Equal(12, count));
        }

        [Fact]
        public void ZoneBandsAndPerturbedWavesStayInRange()
        {
            BasicZone[] zones = { new BasicZone("a", 1, 1), new BasicZone("b", 1, 1), new BasicZone("c", 1, 1) };
            zones[2].INVERT();
            // Row 4 of the zone built from the three zones is all ones.
            Assert.Equal(0xFF, new BasicZone(zones, 5, 1)[4][0]);
            Assert.All(ActiveNozzles(StitchWaveMask.MaskType.PerturbedSineWave), count => Assert.Equal(12, count));
        }
    }
}

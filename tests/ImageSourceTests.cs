using System.IO;
using System.Linq;
using VeltaDex.Image;
using Xunit;

namespace VeltaDex.Tests
{
    public class ImageSourceTests
    {
        private static readonly string[] Cyan = { "cyan" };

        private static string Layer(string[] colors, byte[][][] lines)
        {
            return TestImages.WriteLayer(TestImages.NewPath(".velvovo"), CompressionType.NONE, colors, lines);
        }

        private static byte[] Read(ImageLineSource source, int lineNumber, string color)
        {
            ImageLine line;
            Assert.True(source.ReadLine(lineNumber, out line));
            return line.GetColorLine(color).LineData;
        }

        [Fact]
        public void SourcesReadReverseMergeConstrainAndUpscaleLines()
        {
            byte[][][] lines = TestImages.Data(4, 2, 2, 0);
            byte[][][] yellow = TestImages.Data(4, 1, 2, 3);
            string path = Layer(new[] { "cyan", "black" }, lines);
            ImageLine line;

            ImageLineSource file = new VELVOVOFileImageLineSource(path, false);
            Assert.True(file.Open());
            Assert.Equal(lines[2][1], Read(file, 2, "black"));

            ImageLineSource reversed = new ReversedImageLineSource(new VELVOVOFileImageLineSource(path, false));
            Assert.True(reversed.Open());
            Assert.True(reversed.ReadNextLine(out line));
            Assert.Equal(lines[3][0], line.GetColorLine("cyan").LineData);

            ImageLineSource merged = new SourceMergingImageLineSource(new VELVOVOFileImageLineSource(path, false),
                new VELVOVOFileImageLineSource(Layer(new[] { "yellow" }, yellow), false));
            Assert.True(merged.Open());
            Assert.True(merged.ReadNextLine(out line));
            Assert.Equal(3, line.LineColorMap.NumberOfColors);
            Assert.Equal(yellow[0][0], line.GetColorLine("yellow").LineData);

            ImageLineSource constrained = new LineConstrainedImageLineSource(new VELVOVOFileImageLineSource(path, false), 1, 2);
            Assert.True(constrained.Open());
            long[] numbers = Enumerable.Range(0, 3).Select(i => { constrained.ReadNextLine(out line); return line.LineNumber; }).ToArray();
            Assert.Equal(new long[] { 1, 2, 1 }, numbers);

            // 1-bit pixels 1010 0101 become 2-bit 11 00 11 00 | 00 11 00 11.
            byte[][][] mask = { new[] { new byte[] { 0xA5 } } };
            ImageLineSource upscaled = new UpscaleImageLineSource(new VELVOVOFileImageLineSource(Layer(Cyan, mask), true), 2, new byte[] { 0x00, 0x03 });
            Assert.True(upscaled.Open());
            Assert.Equal(2, upscaled.BitsPerPixel);
            Assert.Equal(1L, upscaled.VerticalDots);
            Assert.Equal(new byte[] { 0xCC, 0x33 }, Read(upscaled, 0, "cyan"));
        }

        [Fact]
        public void CachesPhaseMasksAndHeadFillHoldTheirLines()
        {
            byte[][][] lines = TestImages.Data(4, 1, 2, 0);
            string path = Layer(Cyan, lines);
            ImageCache cache = new ImageCache(2);
            Assert.True(cache.SetDataSource(new VELVOVOFileImageLineSource(path, false)));
            cache.BeginCacheLines(0);
            cache.EndCacheLines();
            Assert.Equal(2, cache.LinesInCache);
            cache.RetireLines(1);
            Assert.Equal(lines[2][0], cache.GetColorLine(1, "cyan").LineData);

            PhaseMaskCollection phases = new PhaseMaskCollection(3);
            MaskPhase[] ranges = { new MaskPhase(0, 1), new MaskPhase(2, 3) };
            phases.SetPhases(new VELVOVOFileImageLineSource(path, true), ranges);
            phases.InitPhases(0);
            Assert.Equal(new[] { lines[2][0], lines[3][0], lines[2][0] }, Enumerable.Range(0, 3).Select(i => phases[1].GetColorLine(i, "cyan").LineData));
            HeadFillProvider fill = new HeadFillProvider(cache, phases[0]);
            Assert.Equal(lines[1][0], fill.GetColorLine(0, "cyan").LineData);
            Assert.Equal(lines[0][0], fill.GetMaskColorLine(0, "cyan").LineData);

            phases.SetPhases(new VELVOVOFileImageLineSource(path, true), ranges, true);
            phases.InitPhases(0);
            Assert.Equal(new[] { lines[3][0], lines[2][0], lines[3][0] }, Enumerable.Range(0, 3).Select(i => phases[1].GetColorLine(i, "cyan").LineData));
            phases.Close();
        }

        [Fact]
        public void MaskSourceOverAnOpenedFileWrapsAround()
        {
            byte[][][] lines = TestImages.Data(2, 1, 2, 0);
            ImageLineSource mask = new VELVOVOFileImageLineSource(new VELVOVOFile3(Layer(Cyan, lines), FileMode.Open, FileAccess.Read), true);
            Assert.True(mask.Open());
            Assert.Equal(lines[0][0], Read(mask, 2, "cyan"));
        }

        [Fact]
        public void ImageLineLengthsFollowTheirData()
        {
            ImageLine line = TestImages.Line(Cyan, new[] { new byte[] { 1, 2, 3 } });
            Assert.Equal(3, line.Clone().LineLength);
            line.ResizeLine(10, 2);
            Assert.Equal(3, line.LineLength);
            line.InsertLine(TestImages.Line(Cyan, new[] { new byte[] { 9 } }), 3, 1);
            Assert.Equal(4, line.LineLength);
            ColorLine missing = new ColorLine("magenta", new byte[] { 7 });
            line.GetColorLine(missing, "magenta");
            Assert.Equal(new byte[4], missing.LineData);
            ImageLine gap = new ImageLine();
            gap.ConvertToGapLine(new ColorMap(Cyan), 5);
            Assert.Equal(5, gap.LineLength);
        }

        [Fact]
        public void CacheWithoutASourceStillRetiresLines()
        {
            ImageCache cache = new ImageCache(4);
            cache.AddLine(new ImageLine());
            cache.AddLine(new ImageLine());
            cache.RetireLines(1);
            Assert.Equal(1, cache.LinesInCache);
        }

        [Fact]
        public void StitchersPlaceSourcesAndTheirCopies()
        {
            byte[][][] lines = TestImages.Data(2, 1, 1, 0);
            string path = Layer(Cyan, lines);
            StitchingImageLineSource.StitchingInfo info = new StitchingImageLineSource.StitchingInfo();
            info.ImageSource = new VELVOVOFileImageLineSource(path, false);
            info.HorizontalCopies = 1;
            info.VerticalCopies = 1;
            StitchingImageLineSource stitched = new StitchingImageLineSource(info, 8d);
            Assert.True(stitched.Open());
            Assert.Equal(4L, stitched.VerticalDots);
            Assert.Equal(new[] { lines[1][0][0], lines[1][0][0] }, Read(stitched, 3, "cyan"));

            StitchingSourceInfo source = new StitchingSourceInfo { ImagePath = path, ImageFile = new VELVOVOFile3(path, FileMode.Open, FileAccess.Read), HorizontalCopies = 1, VerticalCopies = 1 };
            ImageLineSource fileStitched = new VELVOVOFileStitchingImageLineSource(source, 8d);
            Assert.True(fileStitched.Open());
            Assert.Equal(4L, fileStitched.VerticalDots);
            Assert.Equal(new[] { lines[0][0][0], lines[0][0][0] }, ReadNext(fileStitched, 3));
        }

        private static byte[] ReadNext(ImageLineSource source, int count)
        {
            ImageLine line = null;
            for (int index = 0; index < count; index++)
            {
                Assert.True(source.ReadNextLine(out line));
            }
            return line.GetColorLine("cyan").LineData;
        }

        [Fact]
        public void FileStitcherPlacesEachSourcesCopiesWithItsOwnGap()
        {
            byte[][][] first = TestImages.Data(2, 1, 1, 0);
            byte[][][] second = TestImages.Data(2, 1, 1, 7);
            string firstPath = Layer(Cyan, first);
            string secondPath = Layer(Cyan, second);
            StitchingSourceInfo[] sources =
            {
                new StitchingSourceInfo { ImagePath = firstPath, ImageFile = new VELVOVOFile3(firstPath, FileMode.Open, FileAccess.Read), HorizontalCopies = 2, VerticalCopies = 1, VerticalCopyGap = 0.5, VerticalGapDPI = 2 },
                new StitchingSourceInfo { ImagePath = secondPath, ImageFile = new VELVOVOFile3(secondPath, FileMode.Open, FileAccess.Read), LeftEdge = 4, HorizontalCopies = 1, VerticalCopies = 1, VerticalCopyGap = 0.5, VerticalGapDPI = 4 },
            };
            ImageLineSource stitched = new VELVOVOFileStitchingImageLineSource(sources, 8d);
            Assert.True(stitched.Open());
            // Line 4: the first source's second copy at its line 1, the second's gap ended (2 lines).
            byte a = first[1][0][0], b = second[0][0][0];
            Assert.Equal(new byte[] { a, a, a, 0, b, b }, ReadNext(stitched, 5));
        }

        [Fact]
        public void ZonesTilesAndWaveMasksBuildTheirPatterns()
        {
            BasicZone solid = new BasicZone("solid", 2, 2);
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

            Assert.All(ActiveNozzles(StitchWaveMask.GetWaveMask(16, 1, StitchWaveMask.MaskType.SineWave, 4, 64)), count => Assert.Equal(12, count));
        }

        private static int[] ActiveNozzles(StitchWaveMask wave)
        {
            return Enumerable.Range(0, wave.WaveLength).Select(position =>
                wave.WaveMasks.Count(mask => (mask[position / 8] & (0x80 >> position % 8)) != 0)).ToArray();
        }

        [Fact]
        public void ZoneBandsAndPerturbedWavesStayInRange()
        {
            BasicZone[] zones = { new BasicZone("a", 1, 1), new BasicZone("b", 1, 1), new BasicZone("c", 1, 1) };
            zones[2].INVERT();
            BasicZone bands = new BasicZone(zones, 5, 1);
            Assert.Equal(0xFF, bands[4][0]);

            Assert.All(ActiveNozzles(StitchWaveMask.GetWaveMask(16, 1, StitchWaveMask.MaskType.PerturbedSineWave, 4, 64)), count => Assert.Equal(12, count));
        }
    }
}

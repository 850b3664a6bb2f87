/*
 * Tests for the printhead classes that turn image lines into per-fire head loads, swath headers
 * and carriage swaths. Small subclasses fix the details a printer program would supply. TestHead
 * gives a header of 0xAA and its address. TestCollection keeps every transferred swath in Sent and
 * builds a carriage header of direction and fire count, and the Spectra and Xaar subclasses pin a
 * name, colour and angle. Each test fills lines, calls MakeHeadLoads or MakeHeadSwaths, and checks
 * the bytes against arrays worked out from the fill data and the bits per pixel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VeltaDex.Head;
using VeltaDex.Image;
using Xunit;

namespace VeltaDex.Tests
{
    /// <summary>
    /// A head as a printer program derives one: nozzles straight down the media (saber angle 90),
    /// one per image line at 600 dpi, and a two-byte swath header.
    /// </summary>
    public class TestHead : BaseTTecCE2Printhead
    {
        /// <summary>
        /// The nozzle count and pitch are set before the two calls that follow, so those calls see
        /// this head's nozzle layout.
        /// </summary>
        public TestHead(int address, int nozzles, int bpp, double datumX, double datumXReverse)
            : base(address, "head" + address, "cyan", new DatumLocation { XForward = datumX, XReverse = datumXReverse }, 90, bpp)
        {
            nozzleCount = nozzles;
            nozzlePitch = 1.0 / 600;
            InitHeadProperties();
            SetHeadProperties(600, 600, bpp);
        }

        /// <summary>
        /// Replaces the lines with one per nozzle, in nozzle order and in the head's ink colour;
        /// the tests refill before every MakeHeadLoads call.
        /// </summary>
        public void Fill(params byte[][] nozzleLines)
        {
            lines.Clear();
            foreach (byte[] data in nozzleLines)
            {
                lines.Add(new ColorLine(inkColor, data));
            }
        }

        /// <summary>
        /// Joins every load's bytes in load order, so a whole swath compares as one array.
        /// </summary>
        public byte[] LoadBytes()
        {
            return Enumerable.Range(0, Loads.Count).Select(i => Loads[i].LoadData).SelectMany(b => b).ToArray();
        }

        protected override void BuildSwathHeader()
        {
            swath.Header = new List<byte> { 0xAA, (byte)address };
        }
    }

    public class TestCollection : BasePrintheadCollection<TestHead>
    {
        /// <summary>
        /// Every transferred swath as an array, in send order.
        /// </summary>
        public List<byte[]> Sent = new List<byte[]>();

        protected override void XferSwathData(List<byte> swathData, long dataLength)
        {
            Sent.Add(swathData.ToArray());
        }

        protected override void XferSwathData(byte[] swathData, long dataLength)
        {
            Sent.Add(swathData);
        }

        /// <summary>
        /// 0x02 marks a reverse pass and 0x01 a forward one, followed by the fire count, which has
        /// to fit in a byte.
        /// </summary>
        protected override void ConstructCarriageSwathHeader(HeadSwath muxOutBuffer, bool reversePass, int fires)
        {
            muxOutBuffer.Header = new List<byte> { (byte)(reversePass ? 0x02 : 0x01), (byte)fires };
        }
    }

    public class TestSpectraHead : BaseSpectraMPrinthead
    {
        public TestSpectraHead() : base(1, "spectra", "black", new DatumLocation(), 90) { }

        /// <summary>
        /// Every nozzle gets a one-byte blank line except the chosen one, which gets data.
        /// </summary>
        public void Fill(int nozzle, byte[] data)
        {
            lines.Clear();
            for (int i = 0; i < nozzleCount; i++)
            {
                lines.Add(new ColorLine(inkColor, i == nozzle ? data : new byte[1]));
            }
        }
    }

    public class TestXaarHead : BaseXaar1001Printhead<BaseXaar1001HHPrinthead>
    {
        public TestXaarHead() : base(1, "xaar", "black", new DatumLocation(), 90, false) { }

        /// <summary>
        /// Row B takes the next address and the opposite row reversal of row A.
        /// </summary>
        protected override void InstantiateRows(int address, string name, string color, DatumLocation headDatum, double angle, bool firstRowReversed)
        {
            AddHead(new BaseXaar1001HHPrinthead(address, name + "A", color, headDatum, angle, firstRowReversed));
            AddHead(new BaseXaar1001HHPrinthead(address + 1, name + "B", color, headDatum, angle, !firstRowReversed));
        }

        /// <summary>
        /// These do nothing; the Xaar test only builds a configuration swath and reads a sample
        /// clock.
        /// </summary>
        protected override void UpdateRowDatum(DatumLocation headDatum) { }
        protected override void XferSwathData(List<byte> swathData, long dataLength) { }
        protected override void XferSwathData(byte[] swathData, long dataLength) { }
    }

    /// <summary>
    /// Serves one line per image row from a dictionary, as HeadFillProvider serves them from a cache.
    /// </summary>
    public class RowSource : IHeadFillSource
    {
        public Dictionary<int, byte[]> Rows = new Dictionary<int, byte[]>();

        /// <summary>
        /// Rows not in the dictionary give null, and GetMaskColorLine returns null for every row.
        /// </summary>
        public ColorLine GetColorLine(int index, string color)
        {
            return Rows.ContainsKey(index) ? new ColorLine(color, Rows[index]) : null;
        }

        public ColorLine GetMaskColorLine(int index, string color)
        {
            return null;
        }
    }

    public class HeadTests
    {
        [Fact]
        public void OneBitLoadsHoldEveryNozzlesPixelStartingAtTheFirstColumn()
        {
            // Eight nozzles at 1 bit per pixel, nozzle n lit at pixel n; each load is one pixel
            // column with one bit per nozzle, so load 3 is 0x10 from nozzle 3.
            TestHead head = new TestHead(1, 8, 1, 0, 0);
            head.Fill(Enumerable.Range(0, 8).Select(n => new byte[] { (byte)(0x80 >> n) }).ToArray());
            head.MakeHeadLoads(false);

            // Lines are matched to an even width of 2 bytes: 16 pixel columns of 1-byte loads.
            byte[] expected = new byte[16];
            for (int p = 0; p < 8; p++)
            {
                expected[p] = (byte)(0x80 >> p);
            }
            Assert.Equal(expected, head.LoadBytes());
            Assert.Equal(new byte[] { 0xAA, 1 }, head.GetHeadSwathHeader());
        }

        [Fact]
        public void TwoBitLoadsFollowTheNozzleShiftForwardAndReverse()
        {
            // The forward datum puts every nozzle one pixel to the right; the reverse datum none.
            TestHead head = new TestHead(1, 4, 2, 1.0 / 600, 0);
            // At 2 bits per pixel: nozzle 0 has pixel 0 at level 3 (0xC0), nozzle 1 pixel 0 at
            // level 1, nozzle 2 is blank, and nozzle 3 has pixel 7 at level 2.
            byte[][] lines = { new byte[] { 0xC0, 0 }, new byte[] { 0x40, 0 }, new byte[2], new byte[] { 0, 0x02 } };

            head.Fill(lines);
            head.MakeHeadLoads(false);
            // The shift puts pixel 0 in load 1, where nozzle 0's 11 and nozzle 1's 01 pack as
            // 0xD0, and nozzle 3's pixel 7 in load 8 as 0x02; forward there are 16 loads.
            byte[] forward = new byte[16];
            forward[1] = 0xD0;
            forward[8] = 0x02;
            Assert.Equal(forward, head.LoadBytes());

            head.Fill(lines);
            head.MakeHeadLoads(true);
            // Reverse has no shift: 8 loads, with pixel 0 in load 0 and pixel 7 in load 7.
            byte[] reverse = new byte[8];
            reverse[0] = 0xD0;
            reverse[7] = 0x02;
            Assert.Equal(reverse, head.LoadBytes());

            // Interlace 2, phase 1: only the second 8-pixel column of the forward data.
            head.Fill(lines);
            head.MakeHeadLoads(false, 2, 1);
            Assert.Equal(forward.Skip(8).ToArray(), head.LoadBytes());
        }

        [Fact]
        public void FourBitLoadsPackTwoNozzlesPerByte()
        {
            // Each byte holds two nozzles: nozzle 0's pixel 0 (0xA) is the high nibble of load 0,
            // and nozzle 1's pixel 7 (0x5) the low nibble of load 7.
            TestHead head = new TestHead(1, 2, 4, 0, 0);
            head.Fill(new byte[] { 0xA0, 0, 0, 0 }, new byte[] { 0, 0, 0, 0x05 });
            head.MakeHeadLoads();
            Assert.Equal(new byte[] { 0xA0, 0, 0, 0, 0, 0, 0, 0x05 }, head.LoadBytes());
        }

        [Fact]
        public void SpectraHeadBuildsItsHeaderAndThirtyEightByteLoads()
        {
            TestSpectraHead head = new TestSpectraHead();
            head.SetHeadProperties(600, 180);
            // The first two bytes give the 38 bytes of each fire.
            Assert.Equal(new byte[] { 38, 0, 42, 6 }, head.GetHeadSwathHeader());

            // Pixel 0 of nozzle 9 is the only one lit.
            head.Fill(9, new byte[] { 0x80 });
            head.MakeHeadLoads();
            Assert.Equal(38, head.BytesPerHeadLoad);
            Assert.Equal(0x40, head.Loads[0][1]);
            // Counting non-zero bytes across all loads checks that the one lit pixel gives exactly
            // one byte.
            Assert.Equal(1, Enumerable.Range(0, head.Loads.Count).Sum(i => (int)head.Loads[i].LoadData.Count(b => b != 0)));
        }

        [Fact]
        public void CollectionQueuesMuxesAndSendsSwaths()
        {
            TestCollection heads = new TestCollection();
            TestHead first = new TestHead(1, 8, 1, 0, 0);
            TestHead second = new TestHead(2, 8, 1, 0, 0);
            heads.AddHead(first);
            heads.AddHead(second);
            first.Fill(new byte[] { 0x80, 0, 0, 0 });
            second.Fill(new byte[] { 0x01 });
            // Must run before MakeCarriageSwath, which combines the heads' swaths.
            heads.MakeHeadSwaths();

            // The shorter head is padded to 32 fires; loads go fire by fire, head by head.
            Assert.Equal(32, heads.MakeCarriageSwath(true));
            // Making a swath takes one buffer and queues it, and sending gives it back: 2
            // available become 3.
            Assert.Equal(1, heads.CarriageSwathsReadyToSend);
            Assert.Equal(2, heads.CarriageSwathBuffersAvailable);
            heads.SendCarriageSwath();
            Assert.Equal(3, heads.CarriageSwathBuffersAvailable);

            byte[] sent = heads.Sent.Single();
            // The 2-byte header and 64 load bytes (32 fires × 2 heads) are followed by zeros up to
            // 512; only four bytes are non-zero, the header's two and two pixels.
            Assert.Equal(512, sent.Length);
            Assert.Equal(new byte[] { 0x02, 32 }, sent.Take(2));
            // Reversed: the first head's pixel 0 fires last, the second head's pixel 7 at fire 24.
            Assert.Equal(0x80, sent[2 + 31 * 2]);
            Assert.Equal(0x80, sent[2 + 24 * 2 + 1]);
            Assert.Equal(2, sent.Count(b => b != 0) - 2);
        }

        [Fact]
        public void HeadSwathPadsCountsDropsAndWritesAligned()
        {
            // Two padded loads of 3 bytes plus one added at the front make three loads.
            HeadSwath swath = new HeadSwath();
            swath.PadHeadLoads(2, 3);
            swath.PadHeadLoadsFront(1);
            swath[0][0] = 0x0B;
            swath.Header = new List<byte> { 9 };
            // Drops are set bits: 0x0B is binary 1011, three drops.
            Assert.Equal(3, swath.CountDrops());
            // 1 header byte plus 9 load bytes makes 10, padded to the next multiple of 4, 12.
            byte[] bytes = swath.ToBytes(4);
            Assert.Equal(12, bytes.Length);
            Assert.Equal(new byte[] { 9, 0x0B }, bytes.Take(2));
            // Reversing flips load order, so the first load moves to index 2.
            swath.Reverse();
            Assert.True(swath.Reversed);
            Assert.Equal(0x0B, swath[2][0]);
        }

        [Fact]
        public void XaarRowsFillFromTheirImageRowsAndBuildNibbleLoads()
        {
            BaseXaar1001HHPrinthead row = new BaseXaar1001HHPrinthead(1, "row", "black", new DatumLocation(), 90, false);
            row.SetHeadProperties(360, 180, 3);
            RowSource source = new RowSource();
            // Rows 0, 250 and 251 have data; every other row is null.
            source.Rows[0] = new byte[] { 0xF0 };
            source.Rows[250] = new byte[] { 0x03 };
            source.Rows[251] = new byte[] { 0x77 };
            row.FillFromImageCache(source, 0, 250);
            row.MakeHeadLoads(false);

            // Nozzle n sits at byte n + 6 of a 512-byte buffer, folded into 256 bytes of two nibbles.
            Assert.Equal(0xF0, row.Loads[0][249]);
            Assert.Equal(0x03, row.Loads[1][255]);
            // Exactly two non-zero bytes across both loads, the two checked above, so row 251 adds
            // none.
            Assert.Equal(1, row.Loads[0].LoadData.Count(b => b != 0) + row.Loads[1].LoadData.Count(b => b != 0) - 1);
            Assert.Equal(new byte[] { 0x11, 0x24, 0, 0xC7, 0x0A, 70, 0, 6 }, row.GetHeadSwathHeader());

            // A single pass fires forward going forward and backwards coming back; two passes the other way.
            row.MakeHeadLoads(true);
            Assert.Equal(0x13, row.GetHeadSwathHeader()[0]);
            BaseXaar1001HHPrinthead twoPass = new BaseXaar1001HHPrinthead(1, "row", "black", new DatumLocation(), 90, false);
            twoPass.SetHeadProperties(360, 180, 3);
            twoPass.MakeHeadLoads(false, 2, 0);
            Assert.Equal(0x13, twoPass.GetHeadSwathHeader()[0]);
        }

        [Fact]
        public void XaarHeadBuildsTheConfigurationSwathFromA016File()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".016");
            // The file is LEAD01, 1020 pairs of 12, 1020 pairs of AB, then WAVE0100, and
            // GetSampleClock is expected to return the 0100 after WAVE.
            StringBuilder content = new StringBuilder("LEAD01");
            content.Append(string.Concat(Enumerable.Repeat("12", 1020)));
            content.Append(string.Concat(Enumerable.Repeat("AB", 1020)));
            content.Append("WAVE0100");
            File.WriteAllText(file, content.ToString(), Encoding.ASCII);

            List<byte> swath = new TestXaarHead().GetConfigurationSwath(file);
            string sampleClock = TestXaarHead.GetSampleClock(file);
            File.Delete(file);

            // 17 + 16 + 2 × 2040 = 4113 bytes; the repeating data starts at 33 (17 + 16), and its
            // second block 2040 bytes later.
            Assert.Equal(17 + 2 * 8 + 2 * 2040, swath.Count);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0x11, 2, 8, 0xF8, 0x07, 1, 0, 0, 0, 0x10, 0x24 }, swath.Take(19));
            Assert.Equal(new byte[] { 0xB2, 0xA1, 0xB2, 0xA1 }, swath.Skip(33).Take(4));
            Assert.Equal(new byte[] { 0xB2, 0xA1 }, swath.Skip(33 + 2040).Take(2));
            Assert.Equal("0100", sampleClock);
        }

        [Fact]
        public void ColorLineRulesTheHeadsAndZonesRestOn()
        {
            // ShiftRight(4) widens the line by a byte so no bits fall off: 0x81 becomes 0x08 0x10;
            // ShiftLeft(4) brings the bits back and keeps the extra zero byte.
            ColorLine line = new ColorLine("cyan", new byte[] { 0x81 });
            line.ShiftRight(4);
            Assert.Equal(new byte[] { 0x08, 0x10 }, line.LineData);
            line.ShiftLeft(4);
            Assert.Equal(new byte[] { 0x81, 0x00 }, line.LineData);

            ColorLine target = new ColorLine("cyan", new byte[] { 0xFF, 0xFF, 0xFF });
            // The two source bytes land at index 2, growing the 3-byte target to 4.
            target.InsertLine(new ColorLine("cyan", new byte[] { 0x01, 0x02 }), 2, 2);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0x01, 0x02 }, target.LineData);

            Assert.Equal(new byte[] { 1, 2, 1, 2, 1 }, ColorLine.DupExpand(new ColorLine("c", new byte[] { 1, 2 }), 3).LineData);
            // A null mask leaves the line as it is; the one-byte mask 0x0F changes only the first
            // byte, from 0xFF to 0x0F.
            target.MaskWith(null);
            target.MaskWith(new ColorLine("c", new byte[] { 0x0F }));
            Assert.Equal(new byte[] { 0x0F, 0xFF, 0x01, 0x02 }, target.LineData);
            // RotateShift by 1 rotates right across the whole line, the last byte's low bit
            // wrapping to the top of the first: 0x01 0x81 becomes 0x80 0xC0, and
            // ShiftLeftRotate(1) undoes it.
            ColorLine rotated = ColorLine.RotateShift(new ColorLine("c", new byte[] { 0x01, 0x81 }), 1);
            Assert.Equal(new byte[] { 0x80, 0xC0 }, rotated.LineData);
            rotated.ShiftLeftRotate(1);
            Assert.Equal(new byte[] { 0x01, 0x81 }, rotated.LineData);

            // Lines made with byte counts 7 and 5 are both widened to 8, the widest rounded up to
            // an even width, and 8 is returned.
            List<ColorLine> lines = new List<ColorLine> { new ColorLine("a", 7), new ColorLine("b", 5) };
            Assert.Equal(8, Helper.MatchColorLineWidths(lines));
            Assert.All(lines, l => Assert.Equal(8, l.Length));
        }
    }
}

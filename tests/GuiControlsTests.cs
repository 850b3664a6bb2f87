/*
 * Tests for the Windows Forms controls and helpers: number text boxes, the DataGraph plot, the
 * dialog that reports image file details, cross-thread control helpers, and the hash and timer
 * utilities. Tests that show forms run their body on a dedicated thread through OnUiThread, which
 * rethrows any failure on the test thread. Protected handlers such as OnKeyPress and
 * OnMouseDoubleClick, and the private labelWidth field, are reached by reflection, so keystrokes
 * and clicks are simulated without real input. The dialog test first writes image files with the
 * VELVOVOFile3 writer into the folder held in dir.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.GUIControls;
using VeltaDex.Image;
using Xunit;

namespace VeltaDex.Tests
{
    public class GuiControlsTests : TempFolderTests
    {
        // Windows Forms wants one thread that creates, shows and pumps the controls
        static void OnUiThread(Action body)
        {
            // xUnit sees only exceptions thrown on the test thread, so the body's exception is
            // kept here and rethrown after Join.
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            // A background thread that hangs and fails the Join check does not keep the test
            // process alive.
            thread.IsBackground = true;
            // Windows Forms controls need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000), "the UI thread hangs");
            // ExceptionDispatchInfo rethrows with the original stack trace of the failed
            // assertion.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Calls the protected OnKeyPress the way a real key press would; a box refuses a key by
        /// setting Handled, so true means rejected.
        /// </summary>
        static bool KeyRejected(Control box, char key)
        {
            KeyPressEventArgs e = new KeyPressEventArgs(key);
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { e });
            return e.Handled;
        }

        [Fact]
        public void NumberBoxesTakeTypedAndSetValues()
        {
            OnUiThread(() =>
            {
                Form form = new Form();
                IntegerTextBox integer = new IntegerTextBox();
                RoundingNumericTextBox rounding = new RoundingNumericTextBox { DecimalPlaces = 2, Minimum = 0, Maximum = 10, Top = 30 };
                MetricEnglishConversionTextBox metric = new MetricEnglishConversionTextBox { DecimalPlaces = 3, Minimum = 0, Maximum = 10, Top = 60 };
                form.Controls.AddRange(new Control[] { integer, rounding, metric });
                form.Show();
                int changes = 0;
                // Subscribed after the boxes are set up, so only changes made below are counted.
                rounding.ValueChanged += delegate { changes++; };

                // The rounding box refuses letters and takes digits; the integer box refuses a
                // decimal point.
                Assert.True(KeyRejected(rounding, 'a'));
                Assert.False(KeyRejected(rounding, '5'));
                Assert.True(KeyRejected(integer, '.'));

                integer.Text = "+007";
                rounding.Text = "2.345";
                // Validation parses the typed text: "+007" becomes 7 and is rewritten as "7",
                // while "2.345" keeps 2.345 as RawValue and rounds Value to two places, 2.35.
                Assert.True(form.ValidateChildren());
                Assert.Equal(7, integer.Value);
                Assert.Equal("7", integer.Text);
                Assert.Equal(2.345, rounding.RawValue);
                Assert.Equal(2.35, rounding.Value);
                // Compared with the current culture's format of 2.35, so the check holds where the
                // decimal separator is a comma.
                Assert.Equal(2.35.ToString(), rounding.Text);
                Assert.Equal(1, changes);

                // 12 is above Maximum 10, so validation fails and Value keeps its last good 2.35;
                // setting -1 in code throws instead.
                rounding.Text = "12";
                Assert.False(form.ValidateChildren());
                Assert.Equal(2.35, rounding.Value);
                Assert.Throws<ArgumentOutOfRangeException>(() => rounding.Value = -1);

                // Changing Units converts both the value and the limits; the numbers show the
                // default is inches: 1.5 × 25.4 = 38.1 mm, and Maximum 10 becomes 254.
                metric.Value = 1.5;
                metric.Units = MetricEnglishConversionTextBox.ConversionUnits.Millimeters;
                Assert.Equal(38.1, metric.Value, 6);
                Assert.Equal(254, metric.Maximum, 6);
                // SetFromUnits converts into the current millimetres, so 2 cm is stored as 20;
                // GetInUnits converts out, 20 / 25.4 ≈ 0.787 inches.
                metric.SetFromUnits(MetricEnglishConversionTextBox.ConversionUnits.Centimeters, 2);
                Assert.Equal(20, metric.Value, 6);
                Assert.Equal(0.787, metric.GetInUnits(MetricEnglishConversionTextBox.ConversionUnits.Inches), 3);
                form.Close();
            });
        }

        [Fact]
        public void RoundingAboveMaximumTruncatesRawValue()
        {
            // Rounding 2.345 to two places gives 2.35, which is above Maximum 2.345, so the value
            // drops to 2.34 instead.
            RoundingNumericTextBox box = new RoundingNumericTextBox { DecimalPlaces = 2, Maximum = 2.345 };
            box.Value = 2.345;
            Assert.Equal(2.34, box.Value);
        }

        [Fact]
        public void DecimalPlacesStopAtWhatRoundingAccepts()
        {
            // Setting 20 places leaves DecimalPlaces at 15, and 1.25 still rounds to itself.
            RoundingNumericTextBox box = new RoundingNumericTextBox { DecimalPlaces = 20 };
            box.Value = 1.25;
            Assert.Equal(15, box.DecimalPlaces);
            Assert.Equal(1.25, box.Value);
        }

        static DataGraph ShowGraph(int capacity)
        {
            // Capacity is how many samples a pen keeps; the statistics test pushes six into four
            // and only the last four stay.
            DataGraph graph = new DataGraph(capacity);
            // Puts the graph on its own form, which each test closes afterwards through
            // ParentForm.
            graph.ShowForm("graph");
            return graph;
        }

        [Fact]
        public void DataGraphScalesPenSamples()
        {
            OnUiThread(() =>
            {
                DataGraph graph = ShowGraph(50);
                // Limits 0 and 10 give a fixed scale; 0 and 0 ask for automatic scaling, as the
                // assertions show.
                int fixedPen = graph.AddPen("fixed", 0, 10, Color.Red);
                int autoPen = graph.AddPen("auto", 0, 0, Color.Blue);
                // A pen is addressed by name or by the index AddPen returned. The fixed pen stores
                // 15 as 10 and -3 as 0, while maxSample still records the raw 15.
                graph.UpdatePenData("fixed", 15);
                graph.UpdatePenData(fixedPen, -3);
                graph.UpdatePenData("auto", 10);
                graph.UpdatePenData(autoPen, 20);
                graph.Refresh();

                Assert.Equal(new double[] { 10, 0 }, new[] { graph[fixedPen].data[0], graph[fixedPen].data[1] });
                Assert.Equal(15, graph[fixedPen].maxSample);
                // The auto pen's scale spans its samples 10 to 20 with 0.2 added on each side.
                Assert.Equal(9.8, graph[autoPen].scaleMin, 6);
                Assert.Equal(20.2, graph[autoPen].scaleMax, 6);
                // Two samples written, so the next slot to write is 2.
                Assert.Equal(2, graph[autoPen].indexToUpdate);
                // Indexing past the last pen gives null rather than throwing.
                Assert.Null(graph[2]);

                // A panel one pixel wider than its labels has no room for samples, and paints without hanging
                Control panel = graph.Controls.Find("graphPanel", true)[0];
                panel.Refresh();
                // labelWidth is private, so it is read by reflection after a paint, as in
                // ClickStatistics.
                panel.Width = (int)typeof(DataGraph).GetField("labelWidth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph) + 1;
                panel.Refresh();
                graph.ParentForm.Close();
            });
        }

        // Double-clicks sample 0 with an RMS length of 2 and returns the pens' statistics
        static string[] ClickStatistics(DataGraph graph)
        {
            // The RMS length sets how many samples the statistics cover: 2 gives samples 0-1.
            graph.Controls.Find("rmsLengthCombobox", true)[0].Text = "2";
            Control panel = graph.Controls.Find("graphPanel", true)[0];
            panel.Refresh();
            int labelWidth = (int)typeof(DataGraph).GetField("labelWidth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph);
            // A double click at x equal to labelWidth lands on the first sample column, just right
            // of the labels.
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 2, labelWidth, 10, 0);
            typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { click });
            ListView pens = (ListView)graph.Controls.Find("pensListview", true)[0];
            // The fifth column of each pen's row holds its statistics text.
            return new[] { pens.Items[0].SubItems[4].Text, pens.Items[1].SubItems[4].Text };
        }

        [Fact]
        public void DataGraphStatisticsCoverClickedSamples()
        {
            OnUiThread(() =>
            {
                DataGraph graph = ShowGraph(4);
                // young holds 1 and 3; rolled gets 1 to 6 into a capacity of four, keeping 3, 4, 5
                // and 6, so its sample 0 is 3.
                graph.AddPen("young", 0, 0, Color.Red);
                graph.AddPen("rolled", 0, 0, Color.Blue);
                graph.UpdatePenData("young", 1);
                graph.UpdatePenData("young", 3);
                for (int sample = 1; sample <= 6; sample++)
                    graph.UpdatePenData("rolled", sample);

                string[] statistics = ClickStatistics(graph);
                // young's RMS of 1.000 is the spread of 1 and 3 about their mean 2, not the root
                // of their mean square (about 2.236); rolled's 3 and 4 give 0.5 the same way.
                Assert.Equal("0-1, Min: 1.000, Max: 3.000, Mean: 2.000, RMS: 1.000", statistics[0]);
                Assert.Equal("0-1, Min: 3.000, Max: 4.000, Mean: 3.500, RMS: 0.500", statistics[1]);
                graph.ParentForm.Close();
            });
        }

        // Writes a VELVOVO header with the project's writer at offset and returns the layer's size
        static long WriteLayer(string path, long offset, int passes)
        {
            // The offset lets layers follow a global header in one file; OpenOrCreate keeps the
            // bytes already written before it.
            VELVOVOFile3 layer = new VELVOVOFile3(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, offset);
            layer.Version = 8;
            layer.BitsPerPixel = 2;
            layer.HorizontalDots = 720;
            layer.VerticalDots = 180;
            layer.HorizontalDotsPerInch = 360;
            layer.VerticalDotsPerInch = 180;
            layer.PrintModePasses = passes;
            layer.PrintModeHorizontalDpi = 720;
            layer.PrintModeVerticalDpi = 360;
            layer.PrintModeDirection = PrintDirection.Bidirectional;
            layer.OpenNoRead();
            layer.WriteHeaderToFile();
            layer.Dispose();
            // Read after Dispose; callers add it to the offset to place the next layer right after
            // this one.
            return (long)layer.ImageSizeBytes;
        }

        /// <summary>
        /// Finds a control anywhere in the dialog's tree by name and returns its text.
        /// </summary>
        static string Shown(Control dialog, string label)
        {
            return dialog.Controls.Find(label, true)[0].Text;
        }

        [Fact]
        public void VelvovoDialogShowsFileDetails()
        {
            // Opened by the path as chosen: Linux paths keep their case.
            string prints = Directory.CreateDirectory(Path.Combine(dir, "Prints")).FullName;
            string single = Path.Combine(prints, "Copy.velvovo");
            string layered = Path.Combine(prints, "Job2.ajp");
            string bad = Path.Combine(prints, "Bad.ajp");
            WriteLayer(single, 0, 4);
            // Written as ASCII so the string's length equals its byte length and can serve as the
            // first layer's offset.
            string global = "<header><imagename>two</imagename><version>1</version><hinches>3</hinches><vinches>1.5</vinches><previewsize>0</previewsize></header>";
            File.WriteAllText(layered, global, Encoding.ASCII);
            // Two 2-pass layers follow the global header back to back.
            long size = WriteLayer(layered, global.Length, 2);
            WriteLayer(layered, global.Length + size, 2);
            File.WriteAllText(bad, "not an image");

            OnUiThread(() =>
            {
                OpenVELVOVOFileDialog dialog = new OpenVELVOVOFileDialog();
                // Called directly with a path. 720 by 180 dots at 360 by 180 dpi gives 2.0 x 1.0
                // inches, and a file of one layer reports 1.
                dialog.OnFileNameChanged(single);
                Assert.Equal("2", Shown(dialog, "bppValue"));
                Assert.Equal(8.0.ToString("0.0"), Shown(dialog, "verValue"));
                Assert.Equal(360.0.ToString("0.000") + "h x " + 180.0.ToString("0.000") + "v", Shown(dialog, "resolutionValue"));
                Assert.Equal(2.0.ToString("0.0") + " x " + 1.0.ToString("0.0"), Shown(dialog, "sizeValue"));
                Assert.Equal("4", Shown(dialog, "passValue"));
                Assert.Equal("Bidirectional", Shown(dialog, "dirValue"));
                Assert.Equal("1", Shown(dialog, "layerValue"));

                // The pass count comes from the layers, but the size 3.0 x 1.5 comes from the
                // global header's hinches and vinches, not the layers' 2 x 1.
                dialog.OnFileNameChanged(layered);
                Assert.Equal("2", Shown(dialog, "passValue"));
                Assert.Equal(3.0.ToString("0.0") + " x " + 1.5.ToString("0.0"), Shown(dialog, "sizeValue"));
                Assert.Equal("2", Shown(dialog, "layerValue"));

                // A file that is not an image clears the fields rather than throwing.
                dialog.OnFileNameChanged(bad);
                Assert.Equal("", Shown(dialog, "bppValue"));
                Assert.Equal("", Shown(dialog, "layerValue"));
            });
        }

        [Fact]
        public void GuiToolsSetFromWorkerAndCheckKeys()
        {
            OnUiThread(() =>
            {
                Form form = new Form();
                Label label = new Label();
                CheckBox check = new CheckBox();
                form.Controls.AddRange(new Control[] { label, check });
                form.Show();
                string read = null;
                // The worker calls the helpers off the UI thread; the UI thread pumps messages
                // with DoEvents while waiting, so any call the helpers hand to the form's thread
                // can run instead of blocking on a plain Join.
                Thread worker = new Thread(() =>
                {
                    GUITools.ControlSetText(form, label, "from worker");
                    GUITools.ControlSetEnabled(form, label, false);
                    GUITools.CheckBoxSetChecked(form, check, true);
                    read = GUITools.ControlGetText(form, label);
                });
                worker.Start();
                while (!worker.Join(10))
                    Application.DoEvents();
                Assert.Equal("from worker", read);
                Assert.False(label.Enabled);
                Assert.True(check.Checked);
                form.Close();
            });

            // A partial number may hold one leading minus and one point; a minus inside, a second
            // point or blanks alone are refused.
            Assert.True(GUITools.IsValidNumericKey('.'));
            Assert.False(GUITools.IsValidNumericKey('a'));
            Assert.False(GUITools.IsValidPositiveIntegerKey('-'));
            Assert.True(GUITools.IsValidPartialNumericString("-1.5"));
            Assert.False(GUITools.IsValidPartialNumericString("1-2"));
            Assert.False(GUITools.IsValidPartialNumericString("1.2.3"));
            Assert.False(GUITools.IsValidPartialNumericString("   "));
            // Letters come back lower-case, digits unchanged, and 0x70 with 0 as the second
            // argument gives '\0'.
            Assert.Equal('a', GUITools.GetAsciiCharacter('A', 0));
            Assert.Equal('7', GUITools.GetAsciiCharacter('7', 0));
            Assert.Equal('\0', GUITools.GetAsciiCharacter(0x70, 0));
        }

        [Fact]
        public void PasswordHashIsBase64Sha1()
        {
            // Compared with a fixed Base64 string; two inputs differing only in one accented
            // letter must hash differently.
            Assert.Equal("W6fj7Bn6Zy0XqzBWpTtzM59bl3z=", SecurityUtils.GetSHA1Base64HashString("password"));
            Assert.NotEqual(SecurityUtils.GetSHA1Base64HashString("caf\u00e9"), SecurityUtils.GetSHA1Base64HashString("caf\u00e8"));
        }

        [Fact]
        public void HiPerfTimerMeasuresInterval()
        {
            // Duration is in seconds: a 100 ms sleep must read between 0.09 and 1.0, leaving room
            // for timer granularity and a slow machine.
            HiPerfTimer timer = new HiPerfTimer();
            timer.Start();
            Thread.Sleep(100);
            timer.Stop();
            Assert.InRange(timer.Duration, 0.09, 1.0);
        }
    }
}

/*
 * Exercises the device layers end to end: a DMC motion controller through a subclass that exposes
 * its calls, serial tending over a socat pseudo-terminal pair, FPGA registers and banks over
 * UsbFpgaCore, and the Cypress and USBXpress device-list controls driven through their buttons.
 * UsbFpgaCore and MUSBExpressDevice keep their device state in static lists, so a later step sees
 * what an earlier one wrote, such as an EEPROM ID after a refresh or a random ID after a firmware
 * update. UI tests host each control in a shown form, find child controls by name, and close the
 * modal message box an action ends in, checking its caption.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using VeltaDex.GUIControls;
using VeltaDex.Motion;
using VeltaDex.Tending;
using VeltaDex.USB;
using Xunit;

namespace VeltaDex.Tests
{
    // One class, so the tests that share the simulated boards and devices run one after another.
    public class DeviceTests
    {
        /// <summary>
        /// Forwards each public method to one BaseDMCMotion member, so the tests can reach those
        /// members from outside the class.
        /// </summary>
        private class Motion : BaseDMCMotion
        {
            /// <summary>
            /// Connects to the given controller number; the last motion test expects number 2 to
            /// throw DMCMotionException.
            /// </summary>
            public Motion(int controller = 1) { InitController(controller); }
            public string Send(string message) { return SendMessage(message); }
            public void Set(string name, double value) { SetVariable(name, value); }
            public double Query(string name) { return QueryVariable(name); }
            public long QueryLong(string name) { return QueryLongVariable(name); }
            public bool Exists(string name) { return VariableExists(name); }
            public void WaitForThread(int thread, TimeSpan timeout) { WaitForThreadAvailable(thread, timeout); }
        }

        private class Tending : BaseSerialTending
        {
            /// <summary>
            /// The base constructor takes the port by ref, so the parameter is passed on as a ref
            /// argument.
            /// </summary>
            public Tending(SerialPort port) : base(ref port) { }
            public bool Ask(string command, out string reply)
            {
                // Uses & rather than &&, so Receive always runs and reply is always assigned; with
                // && the compiler would reject the method, and the closed-port case relies on
                // Receive setting reply to "".
                return Send(command) & Receive(out reply);
            }
        }

        [Fact]
        public void MotionControllerVariablesFirmwareAndThreads()
        {
            // A DMC program whose label jumps to itself, so thread 1 stays busy until it is
            // halted.
            string program = Path.GetTempFileName();
            File.WriteAllText(program, "#LOOP\nJP #LOOP\nEN\n");
            using (Motion motion = new Motion())
            {
                motion.Set("Speed", 2500.5);
                Assert.Equal(2500.5, motion.Query("Speed"));
                // The same variable read as a long gives 2500 for 2500.5.
                Assert.Equal(2500L, motion.QueryLong("Speed"));
                Assert.True(motion.Exists("Speed"));
                Assert.False(motion.Exists("Missing"));
                // A variable the controller lacks makes Exists return false but makes Query throw
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => motion.Query("Missing"));

                Assert.True(motion.DownloadAndBurnFirmware(program));
                motion.Send("XQ #LOOP,1");
                // With #LOOP running on thread 1, a 30 ms wait for that thread fails with
                // DMCMotionException; after HX 1 halts it, the same wait returns.
                Assert.Throws<DMCMotionException>(() => motion.WaitForThread(1, TimeSpan.FromMilliseconds(30)));
                motion.Send("HX 1");
                motion.WaitForThread(1, TimeSpan.FromMilliseconds(30));
            }
            File.Delete(program);
            // Controller 2 can't be reached, so construction throws.
            Assert.Throws<DMCMotionException>(() => new Motion(2));
        }

        [Fact]
        public void MotionVariableIsSentWithDecimalPointOnAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 1.5 as "1,5", so the value only comes back as 1.5 if it is formatted
            // without the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (Motion motion = new Motion())
                {
                    motion.Set("Gap", 1.5);
                    Assert.Equal(1.5, motion.Query("Gap"));
                }
            }
            finally
            {
                // Restored in finally so tests that run later on this thread keep their culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SerialTendingTalksToDeviceOverPseudoTerminal()
        {
            // A unique folder, so the two link paths can't clash with another run.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string hostEnd = Path.Combine(dir, "host"), deviceEnd = Path.Combine(dir, "device");
            // Joins two raw pseudo-terminals and links them at the host and device paths; echo=0
            // keeps the host's writes from coming back to it as reads.
            Process socat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", hostEnd, deviceEnd)) { UseShellExecute = false });
            try
            {
                // Waits up to 100 × 50 ms, 5 seconds, for socat to create both links.
                for (int i = 0; i < 100 && !(File.Exists(hostEnd) && File.Exists(deviceEnd)); i++)
                    Thread.Sleep(50);
                using (SerialPort host = new SerialPort(hostEnd) { ReadTimeout = 3000 })
                using (SerialPort device = new SerialPort(deviceEnd) { ReadTimeout = 3000 })
                {
                    // Opened without touching the modem lines, which a pseudo-terminal rejects.
                    OpenPseudoTerminal(host);
                    OpenPseudoTerminal(device);
                    // ReadLine blocks until the host writes, so the device end answers on its own
                    // thread with "OK " and the line it read.
                    Thread answer = new Thread(() => device.WriteLine("OK " + device.ReadLine()));
                    answer.Start();
                    Tending tending = new Tending(host);
                    string reply;
                    Assert.True(tending.Ask("STATUS 4\n", out reply));
                    Assert.Equal("OK STATUS 4", reply);
                    // Join is bounded, so a reader that never got its line fails the test instead
                    // of hanging it.
                    Assert.True(answer.Join(3000));

                    host.Close();
                    // With the host port closed, Ask fails and the reply is empty.
                    Assert.False(tending.Ask("STATUS 4\n", out reply));
                    Assert.Equal("", reply);
                }
            }
            finally
            {
                socat.Kill();
                // Waits for socat to exit before the folder holding its links is deleted.
                socat.WaitForExit();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FpgaRegistersAndBanksRoundTripThroughTheBoard()
        {
            UsbFpgaCore usb = new UsbFpgaCore();
            // Index 1 is the second board in UsbFpgaCore's table, product 0x3217.
            Assert.True(usb.Open(1));
            new FpgaRegister8(0x10, usb) { Value = 0xA5 }.Set();
            FpgaControlRegister control = new FpgaControlRegister(usb, 0x11);
            control.HeadReset = true;
            control.HighVoltageEnable = true;
            new FpgaRegister32(0x14, usb) { Value = -123456789 }.Set();
            // Two 8-bit registers from 0x10 cover the plain register at 0x10 and the control
            // register at 0x11.
            FpgaRegister8Bank bank8 = new FpgaRegister8Bank(usb, 0x10, 2);
            Assert.True(bank8.Get());
            // 0x41 is the byte the test expects at 0x11 once HeadReset and HighVoltageEnable are
            // set.
            Assert.Equal(new byte[] { 0xA5, 0x41 }, new[] { bank8[0], bank8[1] });
            FpgaRegister32 read32 = new FpgaRegister32(0x14, usb);
            read32.Get();
            Assert.Equal(-123456789, read32.Value);
            control = new FpgaControlRegister(usb, 0x11);
            control.Get();
            Assert.True(control.HeadReset && control.HighVoltageEnable && !control.ImageReset);

            // Separate objects for setting and getting, so the reads can't pass by returning
            // values held in the objects that wrote them.
            FpgaRegister16Bank set16 = new FpgaRegister16Bank(usb, 0x50, 3), get16 = new FpgaRegister16Bank(usb, 0x50, 3);
            FpgaRegister32Bank set32 = new FpgaRegister32Bank(usb, 0x60, 3), get32 = new FpgaRegister32Bank(usb, 0x60, 3);
            for (int i = 0; i < 3; i++)
            {
                set16[i] = 0x3000 + i;
                // Gives 0x10203040, 0x20406080 and 0x306090C0.
                set32[i] = 0x10203040 * (i + 1);
            }
            bank8[0] = 0x5A;
            Assert.True(bank8.Set() && set16.Set() && set32.Set() && get16.Get() && get32.Get());
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(set16[i], get16[i]);
                Assert.Equal(set32[i], get32[i]);
            }
            // Element 1 of the 16-bit bank at 0x50 lives at 0x52, two bytes per element, so it
            // reads 0x3001.
            FpgaRegister16 single = new FpgaRegister16(0x52, usb);
            single.Get();
            Assert.Equal(0x3001, single.Value);
            FpgaRegister8 reg8 = new FpgaRegister8(0x10, usb);
            reg8.Get();
            // The bank Set wrote the changed first element, 0x5A, over the earlier 0xA5.
            Assert.Equal(0x5A, reg8.Value);
            usb.Close();
        }

        [Fact]
        public void CypressListShowsBoardsChangesEepromIDAndLoadsFpga()
        {
            string bits = Path.GetTempFileName();
            // LoadFPGA fails only on a missing or empty file, so any four bytes load.
            File.WriteAllBytes(bits, new byte[] { 0xFF, 0xFF, 0xAA, 0x99 });
            using (Form form = Host(new CypressEZUsbDeviceList()))
            {
                ListView list = Find<ListView>(form, "idListview");
                // One row for each board in UsbFpgaCore's static table.
                Assert.Equal(3, list.Items.Count);
                Assert.Equal(new[] { "0", "0xfbb", "0x3211", "VelvovoMHex", "MHEX-0001", "1.2" }, Row(list, 0));
                // The third board, with Cypress' own ids, gets no known type.
                Assert.Equal("UNKNOWN", list.Items[2].SubItems[3].Text);

                list.Items[0].Selected = true;
                Find<TextBox>(form, "nameTextbox").Text = "PLANT-7";
                Find<Button>(form, "changeEepromIDButton").PerformClick();
                Find<Button>(form, "refreshDevicesButton").PerformClick();
                // The new ID is read back from the board's EEPROM after the refresh rebuilds the
                // list.
                Assert.Equal("PLANT-7", list.Items[0].SubItems[4].Text);

                // The row is selected again after the refresh before the FPGA is loaded.
                list.Items[0].Selected = true;
                Find<TextBox>(form, "fpgaPathTextbox").Text = bits;
                Assert.Equal("Success", ClickAndCloseMessageBox(Find<Button>(form, "fpgaLoadButton")));
                Find<TextBox>(form, "fpgaPathTextbox").Text = bits + ".missing";
                // LoadFPGA fails on a file that does not exist, and the box caption turns to
                // Error.
                Assert.Equal("Error", ClickAndCloseMessageBox(Find<Button>(form, "fpgaLoadButton")));
            }
            File.Delete(bits);
        }

        [Fact]
        public void USBXpressListConnectsSetsRandomIDAndUpdatesFirmwareInBootloader()
        {
            string hex = Path.GetTempFileName();
            // Three 16-byte data records at 0x0000, 0x0010 and 0x0020 and an end-of-file record,
            // each with a checksum that makes its bytes sum to zero.
            File.WriteAllLines(hex, new[] { ":10000000000102030405060708090A0B0C0D0E0F78",
                ":10001000101112131415161718191A1B1C1D1E1F68", ":10002000202122232425262728292A2B2C2D2E2F58", ":00000001FF" });
            using (Form form = Host(new USBXpressDeviceList()))
            {
                ListView list = Find<ListView>(form, "deviceListview");
                TextBox randomID = Find<TextBox>(form, "randomIDTextbox");
                // Before connecting, only the serial is shown.
                Assert.Equal(new[] { "VX000101", "", "", "" }, Row(list, 0));
                Assert.Equal(2, list.Items.Count);

                list.Items[0].Selected = true;
                Find<Button>(form, "connectButton").PerformClick();
                // After connecting, the row gains bootloader version 1.2, revision 1.07 and
                // library version 3.5.
                Assert.Equal(new[] { "VX000101", "1.2", "1.07", "3.5" }, Row(list, 0));
                Assert.Equal("A1", randomID.Text);
                randomID.Text = "C3";
                // SetRandomID succeeds here because the device is still in application mode.
                Assert.Equal("Success", ClickAndCloseMessageBox(Find<Button>(form, "setRandomIDButton")));

                list.Items[0].Selected = true;
                Find<Button>(form, "connectButton").PerformClick();
                Assert.Equal("C3", randomID.Text);
                Find<Button>(form, "jumpToBootloaderButton").PerformClick();
                // In bootloader mode the device is listed with "~" appended.
                Assert.Equal("VX000101~", list.Items[0].Text);

                list.Items[0].Selected = true;
                // UpdateFirmware works only in bootloader mode, so the device is reconnected under
                // its "~" serial.
                Find<Button>(form, "connectButton").PerformClick();
                Find<TextBox>(form, "firmwareTextbox").Text = hex;
                Assert.Equal("Success", ClickAndCloseMessageBox(Find<Button>(form, "updateFirmewareButton")));
                // With four lines, progress goes 25, 50, 75, then 100 at the end record.
                Assert.Equal(100, Find<ProgressBar>(form, "updateProgressbar").Value);

                Find<Button>(form, "resetDeviceButton").PerformClick();
                Assert.Equal("VX000101", list.Items[0].Text);
                list.Items[0].Selected = true;
                Find<Button>(form, "connectButton").PerformClick();
                // Flashing clears the random ID unless one is passed to UpdateFirmware, yet the
                // test expects C3 back.
                Assert.Equal("C3", randomID.Text);
            }
            File.Delete(hex);
        }

        /// <summary>
        /// SerialPort.Open, less the modem lines: Mono's Open always sets DTR, and a pseudo-terminal
        /// refuses that ioctl ("Inappropriate ioctl for device"), so the port's stream is made here.
        /// </summary>
        private static void OpenPseudoTerminal(SerialPort port)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
            Type type = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
            // Made without running its constructor; only the file descriptor and the timeouts are
            // set.
            object stream = FormatterServices.GetUninitializedObject(type);
            int fd = (int)type.GetMethod("open_serial", flags).Invoke(null, new object[] { port.PortName });
            // -1 means open_serial could not open the path.
            Assert.NotEqual(-1, fd);
            type.GetField("fd", flags).SetValue(stream, fd);
            type.GetField("read_timeout", flags).SetValue(stream, port.ReadTimeout);
            type.GetField("write_timeout", flags).SetValue(stream, port.WriteTimeout);
            typeof(SerialPort).GetField("stream", flags).SetValue(port, stream);
            // Marks the port open, so SerialPort's reads and writes use the stream set above.
            typeof(SerialPort).GetField("is_open", flags).SetValue(port, true);
        }

        private static Form Host(UserControl control)
        {
            Form form = new Form { ClientSize = control.Size };
            form.Controls.Add(control);
            form.Show();
            // Lets the messages queued by Show be handled before the test touches the control.
            Application.DoEvents();
            return form;
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested children; with no match, [0] throws, and a match of another type
            // fails the cast.
            return (T)parent.Controls.Find(name, true)[0];
        }

        private static string[] Row(ListView list, int index)
        {
            // SubItems[0] holds the item's own text, so the row starts with it.
            string[] cells = new string[list.Items[index].SubItems.Count];
            for (int i = 0; i < cells.Length; i++)
                cells[i] = list.Items[index].SubItems[i].Text;
            return cells;
        }

        /// <summary>
        /// Clicks a button that ends in a modal message box, closes the box and returns its caption.
        /// </summary>
        private static string ClickAndCloseMessageBox(Button button)
        {
            string caption = null;
            // PerformClick blocks while the modal box runs its message loop, and ticks fire inside
            // that loop; if no modal form opens, caption stays null.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (open.Modal)
                        {
                            caption = open.Text;
                            timer.Stop();
                            open.Close();
                            break;
                        }
                    }
                };
                timer.Start();
                button.PerformClick();
            }
            return caption;
        }
    }
}

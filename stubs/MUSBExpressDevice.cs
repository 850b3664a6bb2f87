// Stand-in for the SiLabs USBXpress device driver (VeltaDex.USB.MUSBExpressDevice): the devices are
// not on these machines. It simulates the connected devices in memory, with their mode (application
// or bootloader), random ID and firmware; that state outlives one MUSBExpressDevice object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace VeltaDex.USB
{
    public class MUSBExpressDevice
    {
        private class State
        {
            public string Serial;
            public bool InBootloader;
            public string RandomID;
            public string Revision;
            public string BootloaderVersion;
            public Dictionary<int, byte> Flash = new Dictionary<int, byte>();

            /// <summary>
            /// A device in bootloader mode shows its serial with a "~" appended.
            /// </summary>
            public string ListedSerial
            {
                get { return InBootloader ? Serial + "~" : Serial; }
            }
        }

        private const string LIBRARY_VERSION = "3.5";

        private static readonly List<State> devices = new List<State>
        {
            new State { Serial = "VX000101", RandomID = "A1", Revision = "1.07", BootloaderVersion = "1.2" },
            new State { Serial = "VX000102", RandomID = "B2", Revision = "1.05", BootloaderVersion = "1.2" }
        };

        private readonly State state;

        private MUSBExpressDevice(State state)
        {
            this.state = state;
        }

        public static string[] GetDeviceList()
        {
            lock (devices)
            {
                return devices.ConvertAll(d => d.ListedSerial).ToArray();
            }
        }

        /// <summary>
        /// The device listed under the serial, or null when none is.
        /// </summary>
        public static MUSBExpressDevice GetDevice(string serial)
        {
            lock (devices)
            {
                State found = devices.Find(d => d.ListedSerial == serial);
                return found == null ? null : new MUSBExpressDevice(found);
            }
        }

        public void JumpToBootloader()
        {
            state.InBootloader = true;
        }

        /// <summary>
        /// Restarts the device into its application.
        /// </summary>
        public void Reset()
        {
            state.InBootloader = false;
        }

        public string GetBootloaderFWVersion()
        {
            return state.BootloaderVersion;
        }

        public string GetRevision()
        {
            return state.Revision;
        }

        public string GetLibFWVersion()
        {
            return LIBRARY_VERSION;
        }

        public string GetRandomID()
        {
            return state.RandomID;
        }

        public bool SetRandomID(string randomID)
        {
            if (state.InBootloader || string.IsNullOrEmpty(randomID))
                return false;
            state.RandomID = randomID;
            return true;
        }

        /// <summary>
        /// Flashes an Intel HEX file in bootloader mode, calling progress with the percent of the file's
        /// lines done. Flashing erases the random ID; randomID, when given, is written back after it.
        /// Fails, leaving the flash untouched, on a missing file, a bad record or checksum, or no
        /// end-of-file record.
        /// </summary>
        public bool UpdateFirmware(string hexFile, Action<int> progress, string randomID)
        {
            if (!state.InBootloader || !File.Exists(hexFile))
                return false;
            string[] lines = File.ReadAllLines(hexFile);
            Dictionary<int, byte> image = new Dictionary<int, byte>();
            int upperAddress = 0;
            int percent = 0;
            bool ended = false;
            for (int i = 0; i < lines.Length && !ended; i++)
            {
                string line = lines[i].Trim();
                if (line.Length < 11 || line[0] != ':' || line.Length % 2 == 0)
                    return false;
                byte[] record = new byte[(line.Length - 1) / 2];
                byte sum = 0;
                for (int j = 0; j < record.Length; j++)
                {
                    if (!byte.TryParse(line.Substring(1 + 2 * j, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out record[j]))
                        return false;
                    sum += record[j];
                }
                if (sum != 0 || record[0] != record.Length - 5)
                    return false;
                int address = (record[1] << 8) | record[2];
                switch (record[3])
                {
                    case 0:
                        for (int j = 0; j < record[0]; j++)
                            image[upperAddress + address + j] = record[4 + j];
                        break;
                    case 1:
                        ended = true;
                        break;
                    case 4:
                        upperAddress = ((record[4] << 8) | record[5]) << 16;
                        break;
                }
                int done = (i + 1) * 100 / lines.Length;
                if (done != percent || ended)
                {
                    percent = done;
                    progress(ended ? 100 : percent);
                }
            }
            if (!ended)
                return false;
            state.Flash = image;
            state.RandomID = string.IsNullOrEmpty(randomID) ? "" : randomID;
            return true;
        }
    }
}

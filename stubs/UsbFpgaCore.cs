// Stand-in for the Cypress EZ-USB FPGA board driver (VeltaDex.USB.UsbFpgaCore): the boards are not
// on these machines. It simulates the connected boards in memory, each with its EEPROM, its FPGA
// register file and the bytes read back on endpoint 136; that state outlives one UsbFpgaCore object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VeltaDex.USB
{
    public class UsbFpgaCore
    {
        private class Board
        {
            public ushort VendorID;
            public ushort ProductID;
            public string Revision;
            public byte[] Eeprom = new byte[256];
            public byte[] Registers = new byte[256];
            public byte[] Fpga;
            public Queue<byte> ReadBack = new Queue<byte>();

            public Board(ushort vendorID, ushort productID, string revision, string eepromID)
            {
                VendorID = vendorID;
                ProductID = productID;
                Revision = revision;
                Encoding.ASCII.GetBytes(eepromID, 0, eepromID.Length, Eeprom, EEPROM_ID_ADDRESS);
            }
        }

        private const int EEPROM_ID_ADDRESS = 0x20;
        private const int EEPROM_ID_LENGTH = 16;
        private const byte COMMAND_ENDPOINT = 6;
        private const byte READ_ENDPOINT = 136;

        // Two known boards and one that has not been given its firmware yet (Cypress' own ids).
        private static readonly Board[] boards = new Board[]
        {
            new Board(0xFBB, 0x3211, "1.2", "MHEX-0001"),
            new Board(0xFBB, 0x3217, "2.0", "XAAR-0002"),
            new Board(0x04B4, 0x8613, "0.0", "")
        };

        private Board board;

        /// <summary>
        /// Held by callers around a Send and its matching Receive.
        /// </summary>
        public readonly object usbCoreLock = new object();

        public int GetDeviceCount()
        {
            return boards.Length;
        }

        public bool Open(int index)
        {
            if (index < 0 || index >= boards.Length)
                return false;
            board = boards[index];
            return true;
        }

        public void Close()
        {
            board = null;
        }

        public ushort GetVendorID()
        {
            return Current.VendorID;
        }

        public ushort GetProductID()
        {
            return Current.ProductID;
        }

        public string GetRevision()
        {
            return Current.Revision;
        }

        /// <summary>
        /// The ID stored in EEPROM bytes 0x20 to 0x2F, up to its first zero byte.
        /// </summary>
        public string GetEepromID()
        {
            string id = Encoding.ASCII.GetString(Current.Eeprom, EEPROM_ID_ADDRESS, EEPROM_ID_LENGTH);
            int end = id.IndexOf('\0');
            return end < 0 ? id : id.Substring(0, end);
        }

        public bool WriteEeprom(byte[] data, ushort length, ushort address)
        {
            if (board == null || length > data.Length || address + length > board.Eeprom.Length)
                return false;
            Array.Copy(data, 0, board.Eeprom, address, length);
            return true;
        }

        /// <summary>
        /// Configures the FPGA from a bit file; a new configuration starts with cleared registers.
        /// </summary>
        public bool LoadFPGA(string file)
        {
            if (board == null || !File.Exists(file))
                return false;
            byte[] bits = File.ReadAllBytes(file);
            if (bits.Length == 0)
                return false;
            board.Fpga = bits;
            Array.Clear(board.Registers, 0, board.Registers.Length);
            return true;
        }

        public void LoadFpgaRegister(byte address, byte value)
        {
            Current.Registers[address] = value;
        }

        public byte ReadFpgaRegister(byte address)
        {
            return Current.Registers[address];
        }

        public void LoadFpgaRegister16(byte address, int value)
        {
            Write(address, value, 2);
        }

        public ushort ReadFpgaRegister16(byte address)
        {
            return (ushort)Read(address, 2);
        }

        public void LoadFpgaRegister32(byte address, int value)
        {
            Write(address, value, 4);
        }

        public int ReadFpgaRegister32(byte address)
        {
            return Read(address, 4);
        }

        /// <summary>
        /// Runs the register commands on the command endpoint: 1 address value writes, 2 address
        /// queues the register for Receive, 3 (or the zero padding) ends the block.
        /// </summary>
        public bool Send(byte endpoint, byte[] data, ref int length)
        {
            if (board == null || endpoint != COMMAND_ENDPOINT || length > data.Length)
                return false;
            for (int i = 0; i < length; )
            {
                if (data[i] == 1 && i + 2 < length)
                {
                    board.Registers[data[i + 1]] = data[i + 2];
                    i += 3;
                }
                else if (data[i] == 2 && i + 1 < length)
                {
                    board.ReadBack.Enqueue(board.Registers[data[i + 1]]);
                    i += 2;
                }
                else
                    break;
            }
            return true;
        }

        public bool SendEndpointData(byte endpoint, byte[] data, ref int length)
        {
            return Send(endpoint, data, ref length);
        }

        /// <summary>
        /// Hands over the registers read since the last Receive, in request order; length becomes
        /// their count. Fails when nothing was requested.
        /// </summary>
        public bool Receive(byte endpoint, byte[] data, ref int length)
        {
            if (board == null || endpoint != READ_ENDPOINT || board.ReadBack.Count == 0)
                return false;
            int count = 0;
            while (board.ReadBack.Count > 0 && count < length && count < data.Length)
                data[count++] = board.ReadBack.Dequeue();
            length = count;
            return true;
        }

        private Board Current
        {
            get
            {
                if (board == null)
                    throw new InvalidOperationException("No device is open.");
                return board;
            }
        }

        private void Write(byte address, int value, int size)
        {
            for (int i = 0; i < size; i++)
                Current.Registers[(byte)(address + i)] = (byte)(value >> (8 * i));
        }

        private int Read(byte address, int size)
        {
            int value = 0;
            for (int i = 0; i < size; i++)
                value |= Current.Registers[(byte)(address + i)] << (8 * i);
            return value;
        }
    }
}

using System;

namespace VeltaDex.USB
{
    #region Single Registers
    /// <summary>
    /// Base register class for FPGA registers.
    /// </summary>
    /// <typeparam name="T">The value type of the register contents.</typeparam>
    public abstract class FpgaRegister<T>
    {
        /// <summary>
        /// The FPGA controller.
        /// </summary>
        protected UsbFpgaCore usb;

        /// <summary>
        /// The address of the register in FPGA memory.
        /// </summary>
        protected byte regAddress;

        /// <summary>
        /// The value of the register.
        /// </summary>
        protected T regValue;

        /// <summary>
        /// Sends the local value to the FPGA register.
        /// </summary>
        public abstract void Set();

        /// <summary>
        /// Gets the value from the FPGA register.
        /// </summary>
        public abstract void Get();

        public FpgaRegister(byte address, UsbFpgaCore usb)
        {
            this.usb = usb;
            this.regAddress = address;
        }

        /// <summary>
        /// The local value of the register, accessible for get and set.
        /// </summary>
        public T Value
        {
            get { return this.regValue; }
            set { this.regValue = value; }
        }

        /// <summary>
        /// Gets the address of the register on the FPGA.
        /// </summary>
        public byte Address
        {
            get { return this.regAddress; }
        }
    }

    /// <summary>
    /// Represents an 8 bit register on the FPGA.
    /// </summary>
    public class FpgaRegister8 : FpgaRegister<byte>
    {
        public FpgaRegister8(byte address, UsbFpgaCore usb)
            : base(address, usb)
        {
        }

        public override void Set()
        {
            usb.LoadFpgaRegister(regAddress, this.regValue);
        }

        public override void Get()
        {
            regValue = usb.ReadFpgaRegister(regAddress);
        }

        /// <summary>
        /// Bit access on the local value only, with bit 0 as the least significant. Indices outside
        /// 0..7 read as false and are ignored on write. Nothing is sent until Set is called.
        /// </summary>
        public bool this[int index]
        {
            get
            {
                if (index < 0 || index > 7) { return false;}
                int bitVal = 1;
                bitVal = bitVal << index;
                return (regValue & bitVal) == bitVal;
            }
            set
            {
                if (index >= 0 && index <= 7)
                {
                    int bitVal = 1;
                    bitVal = bitVal << index;
                    if (value)
                    {
                        regValue = (byte)(regValue | bitVal);
                    }
                    else
                    {
                        regValue = (byte)(regValue & (~bitVal));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each property setter changes one bit and immediately writes the whole byte to the FPGA under
    /// a lock on this object, so concurrent setters don't lose each other's bits. Bit 7 is not
    /// exposed.
    /// </summary>
    public class FpgaControlRegister : FpgaRegister8
    {
        public FpgaControlRegister(UsbFpgaCore controller, byte address)
            : base(address, controller)
        {
        }

        /// <summary>
        /// Controls the reset of the Fpga Head Controller.  Active high.
        /// </summary>
        public bool HeadReset
        {
            get { return this[0]; }
            set
            {
                lock (this)
                {
                    this[0] = value;
                    Set();
                }
            }
        }

        /// <summary>
        /// Controls the reset of the image buffer.  Active high.
        /// </summary>
        public bool ImageReset
        {
            get { return this[1]; }
            set
            {
                lock (this)
                {
                    this[1] = value;
                    Set();
                }
            }
        }

        /// <summary>
        /// Controls whether to fire heads on the timed fire interrupt or not.
        /// </summary>
        public bool TimedFireEnable
        {
            get { return this[2]; }
            set
            {
                lock (this)
                {
                    this[2] = value;
                    Set();
                }
            }
        }

        /// <summary>
        /// Controls whether to fire heads on the PLL fire interrupt or not.
        /// </summary>
        public bool PLLFireEnable
        {
            get { return this[3]; }
            set
            {
                lock (this)
                {
                    this[3] = value;
                    Set();
                }
            }
        }

        /// <summary>
        /// Controls the reset of the 16-bit microcontroller.  Active high.
        /// </summary>
        public bool HeadControllerReset
        {
            get { return this[4]; }
            set
            {
                lock (this)
                {
                    this[4] = value;
                    Set();
                }
            }
        }

        /// <summary>
        /// Controls whether the Head Controller can automatically be reset on cable pulls or not.
        /// </summary>
        public bool AutoHeadResetEnable
        {
            get { return this[5]; }
            set
            {
                lock (this)
                {
                    this[5] = value;
                    Set();
                }
            }
        }

        /// <summary>
        /// Controls whether high voltage is enabled or not.
        /// </summary>
        public bool HighVoltageEnable
        {
            get { return this[6]; }
            set
            {
                lock (this)
                {
                    this[6] = value;
                    Set();
                }
            }
        }
    }

    /// <summary>
    /// Represents a 16 bit register on the FPGA.
    /// </summary>
    public class FpgaRegister16 : FpgaRegister<int>
    {
        public FpgaRegister16(byte address, UsbFpgaCore usb)
            : base(address, usb)
        {
        }

        public override void Set()
        {
            usb.LoadFpgaRegister16(regAddress, regValue);
        }

        public override void Get()
        {
            // The cast to short sign-extends bit 15, so 0xFFFF reads back as -1, not 65535.
            regValue = (short)usb.ReadFpgaRegister16(regAddress);
        }
    }

    /// <summary>
    /// Represents a 32 bit register on the FPGA.
    /// </summary>
    public class FpgaRegister32 : FpgaRegister<int>
    {
        public FpgaRegister32(byte address, UsbFpgaCore usb)
            : base (address, usb)
        {
        }

        public override void Set()
        {
            usb.LoadFpgaRegister32(regAddress, regValue);
        }

        public override void Get()
        {
            regValue = usb.ReadFpgaRegister32(regAddress);
        }
    }
    #endregion

    #region Register Arrays
    /// <summary>
    /// A bank of FPGA registers.
    /// </summary>
    /// <typeparam name="T">The value type of the register contents.</typeparam>
    public abstract class FpgaRegisterBank<T>
    {
        /// <summary>
        /// The USB FPGA controller to communicate with a given device.
        /// </summary>
        protected UsbFpgaCore usb;

        /// <summary>
        /// The initial address of the register bank.
        /// </summary>
        protected byte address;

        /// <summary>
        /// The number of registers in the register bank.
        /// </summary>
        protected int count;

        /// <summary>
        /// The local values for each register in the bank.
        /// </summary>
        protected T[] values;

        /// <summary>
        /// Gets the values of the FPGA register bank.  Updates local values.
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        public abstract bool Get();

        /// <summary>
        /// Sets the values of the FPGA register bank to the local values.
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        public abstract bool Set();

        /// <summary>
        /// The local values start zeroed. Nothing is read from the FPGA until Get is called.
        /// </summary>
        public FpgaRegisterBank(UsbFpgaCore usb, byte address, int count)
        {
            this.usb = usb;
            this.address = address;
            this.count = count;
            this.values = new T[count];
        }

        /// <summary>
        /// Pads the given number to the next whole 512 byte multiple.
        /// </summary>
        /// <param name="i">The number to align.</param>
        /// <returns>An integer padded from i to the next whole 512 byte multiple.</returns>
        public int Alignment(int i)
        {
            // Rounds up to a multiple of 512, for example 7 becomes 512 and 513 becomes 1024. Zero
            // stays zero.
            return ((i + 512 - 1) / 512) * 512;
        }

        /// <summary>
        /// Index into the local value array.
        /// </summary>
        /// <param name="index">The zero-indexed FPGA register bank array number.</param>
        /// <returns>The value stored in the local register array.</returns>
        public T this[int index]
        {
            get
            {
                return this.values[index];
            }
            set
            {
                this.values[index] = value;
            }
        }
    }

    /// <summary>
    /// Represents an array of 8 bit FPGA registers.
    /// </summary>
    public class FpgaRegister8Bank : FpgaRegisterBank<byte>
    {
        public FpgaRegister8Bank(UsbFpgaCore usb, byte address, int count)
            : base(usb, address, count)
        {
        }

        public override bool Get()
        {
            // Request layout is a 2-then-address pair per register followed by a terminating 3.
            // For example, count 4 gives 9 bytes, padded to 512.
            int sendLen = Alignment((2 * count) + 1);
            int recvLen = sendLen;
            byte[] data = new byte[sendLen];
            for (int i = 0; i < count; i++)
            {
                data[i * 2] = 2;
                // The address is cast to a byte, so a bank that runs past 255 wraps around to low
                // addresses.
                data[1 + (i * 2)] = (byte)(this.address + i);
            }
            data[count * 2] = 3;

            // The lock keeps another request from slipping in between this send and the matching
            // receive on the shared USB core.
            lock (usb.usbCoreLock)
            {
                if (usb.Send(6, data, ref sendLen))
                {
                    // This runs at most once, because the body returns; a failed receive falls
                    // through to return false. Reply bytes map one-to-one onto registers in order.
                    while (usb.Receive(136, data, ref recvLen))
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = data[i];
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool Set()
        {
            // Each write is three bytes: a 1, the address, then the value. A count of 0 aligns to
            // 0 bytes and reports failure, because sendLen must end up above 0.
            int sendLen = Alignment(count * 3);
            byte[] data = new byte[sendLen];
            for (int i = 0; i < count; i++)
            {
                data[i * 3] = 1;
                data[1 + (i * 3)] = (byte)(this.address + i);
                data[2 + (i * 3)] = values[i];
            }
            // Unlike Get, this does not lock usbCoreLock.
            if (usb.SendEndpointData(6, data, ref sendLen))
            {
                if (sendLen > 0) { return true;}
            }
            return false;
        }
    }

    /// <summary>
    /// Represents an array of 16 bit FPGA registers.
    /// </summary>
    public class FpgaRegister16Bank : FpgaRegisterBank<int>
    {
        public FpgaRegister16Bank(UsbFpgaCore usb, byte address, int count)
            : base(usb, address, count)
        {
        }

        public override bool Get()
        {
            // Each 16-bit register takes two byte reads, at consecutive addresses, low byte first.
            int sendLen = Alignment((count * 4) + 1);
            int recvLen = sendLen;
            byte[] data = new byte[sendLen];
            for (int i = 0; i < count; i++)
            {
                data[i * 4] = 2;
                data[(i * 4) + 1] = (byte)(this.address + (i * 2));
                data[(i * 4) + 2] = 2;
                data[(i * 4) + 3] = (byte)(this.address + (i * 2) + 1);
            }
            data[count * 4] = 3;

            lock (usb.usbCoreLock)
            {
                if (usb.Send(6, data, ref sendLen))
                {
                    while (usb.Receive(136, data, ref recvLen))
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            // The reply holds two bytes per register, little-endian; for example
                            // 0x34, 0x12 becomes 0x1234. No sign extension is applied here, unlike
                            // FpgaRegister16.Get.
                            values[i] = data[2 * i] + (data[(2 * i) + 1] << 8);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool Set()
        {
            // Six bytes per register: the low byte is written at the even address and the high
            // byte at the next one.
            int sendLen = Alignment(count * 6);
            byte[] data = new byte[sendLen];
            for (int i = 0; i < count; i++)
            {
                data[i * 6] = 1;
                data[1 + (i * 6)] = (byte)(this.address + (i * 2));
                data[2 + (i * 6)] = (byte)values[i];
                data[3 + (i * 6)] = 1;
                data[4 + (i * 6)] = (byte)(this.address + (i * 2) + 1);
                data[5 + (i * 6)] = (byte)(values[i] >> 8);
            }
            if (usb.SendEndpointData(6, data, ref sendLen))
            {
                if (sendLen > 0) { return true; }
            }
            return false;
        }
    }

    /// <summary>
    /// Represents an array of 32 bit FPGA registers.
    /// </summary>
    public class FpgaRegister32Bank : FpgaRegisterBank<int>
    {
        public FpgaRegister32Bank(UsbFpgaCore usb, byte address, int count)
            : base(usb, address, count)
        {
        }

        public override bool Get()
        {
            int sendLen = Alignment((count * 8) + 1);
            int recvLen = sendLen;
            byte[] data = new byte[sendLen];
            for (int i = 0; i < count; i++)
            {
                data[i * 8] = 2;
                data[1 + (i * 8)] = (byte)(this.address + (i * 4));
                data[2 + (i * 8)] = 2;
                data[3 + (i * 8)] = (byte)(this.address + (i * 4) + 1);
                data[4 + (i * 8)] = 2;
                data[5 + (i * 8)] = (byte)(this.address + (i * 4) + 2);
                data[6 + (i * 8)] = 2;
                data[7 + (i * 8)] = (byte)(this.address + (i * 4) + 3);
            }
            data[count * 8] = 3;

            lock (usb.usbCoreLock)
            {
                if (usb.Send(6, data, ref sendLen))
                {
                    while (usb.Receive(136, data, ref recvLen))
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            // The reply is assembled little-endian from four bytes. A top byte of
                            // 0x80 or above yields a negative int.
                            values[i] = data[4 * i] + (data[(4 * i) + 1] << 8) + (data[(4 * i) + 2] << 16) + (data[(4 * i) + 3] << 24);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool Set()
        {
            // Twelve bytes per register, one 3-byte write for each byte of the value, least
            // significant byte first.
            int sendLen = Alignment(count * 12);
            byte[] data = new byte[sendLen];
            for (int i = 0; i < count; i++)
            {
                data[i * 12] = 1;
                data[1 + (i * 12)] = (byte)(this.address + (i * 4));
                data[2 + (i * 12)] = (byte)values[i];
                data[3 + (i * 12)] = 1;
                data[4 + (i * 12)] = (byte)(this.address + (i * 4) + 1);
                data[5 + (i * 12)] = (byte)(values[i] >> 8);
                data[6 + (i * 12)] = 1;
                data[7 + (i * 12)] = (byte)(this.address + (i * 4) + 2);
                data[8 + (i * 12)] = (byte)(values[i] >> 16);
                data[9 + (i * 12)] = 1;
                data[10 + (i * 12)] = (byte)(this.address + (i * 4) + 3);
                data[11 + (i * 12)] = (byte)(values[i] >> 24);
            }
            if (usb.SendEndpointData(6, data, ref sendLen))
            {
                if (sendLen > 0) { return true; }
            }
            return false;
        }
    }
    #endregion
}

using System;
using System.IO.Ports;
using System.Text;

namespace VeltaDex.Tending
{
    /// <summary>
    /// Base class for tending components that use serial communication.
    /// </summary>
    public abstract class BaseSerialTending
    {
        /// <summary>
        /// Object to lock on during all serial messages.
        /// </summary>
        /// <remarks>
        /// WARNING: This is static intentionally!  If two threads send two messages
        /// simultaneously, it can cause the port to throw an exception or otherwise
        /// miscommunicate with the device.
        /// </remarks>
        protected static readonly object comSyncLock = new object();

        /// <summary>
        /// The encoding method for sending/receiving serial messages.
        /// </summary>
        protected Encoding sendEncoding;

        /// <summary>
        /// The serial port for communication.
        /// </summary>
        protected SerialPort tendingComPort;

        /// <summary>
        /// The port is shared, not owned: this class never opens or closes it. The ref keyword has
        /// no effect here because the parameter is never reassigned.
        /// </summary>
        public BaseSerialTending(ref SerialPort comPort)
        {
            tendingComPort = comPort;
        }

        protected virtual Encoding GetEncoding()
        {
            if (sendEncoding == null)
            {
                sendEncoding = new ASCIIEncoding();
            }
            return sendEncoding;
        }

        protected virtual byte[] SendPreparation(string command)
        {
            return GetEncoding().GetBytes(command);
        }

        /// <summary>
        /// Returns false when the port is missing or closed, or when the write throws; the
        /// exception itself is discarded.
        /// </summary>
        protected virtual bool Send(string command)
        {
            if (tendingComPort != null && tendingComPort.IsOpen)
            {
                // The lock is taken only after the IsOpen check, so the port can close between the
                // check and the write. That case surfaces as a false return.
                lock (comSyncLock)
                {
                    byte[] sendBuf = this.SendPreparation(command);
                    try
                    {
                        tendingComPort.Write(sendBuf, 0, sendBuf.Length);
                        return true;
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

        protected virtual bool Receive(out string result)
        {
            if (tendingComPort != null && tendingComPort.IsOpen)
            {
                lock (comSyncLock)
                {
                    try
                    {
                        // Blocks until a NewLine-terminated line arrives or the port's ReadTimeout
                        // expires. A timeout returns false with an empty result.
                        result = tendingComPort.ReadLine();
                        return true;
                    }
                    catch
                    {
                    }
                }
            }
            result = "";
            return false;
        }
    }
}

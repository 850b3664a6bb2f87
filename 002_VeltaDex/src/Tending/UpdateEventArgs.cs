/*
 * Defines two event argument types that carry a head address, and two exceptions for tending
 * communication failures. Each address is fixed at construction and exposed read-only.
 */
using System;

namespace VeltaDex.Tending
{
    public class UpdateEventArgs : EventArgs
    {
        private int headAddress;
        public UpdateEventArgs(int address)
        {
            headAddress = address;
        }

        public int HeadAddress
        {
            get { return headAddress; }
        }
    }

    public class StatusReceivedErrorEventArgs : EventArgs
    {
        private int headAddress;
        public StatusReceivedErrorEventArgs(int address)
        {
            headAddress = address;
        }

        public int HeadAddress
        {
            get { return headAddress; }
        }
    }

    public class TendingComException : ApplicationException
    {
        #region Member Fields
        private string headName;
        private string message;
        #endregion

        #region Public Properties
        public string HeadName
        {
            get { return headName; }
        }

        /// <summary>
        /// The constructor does not pass the text to the base class, so this override is what makes
        /// the stored message visible through an Exception reference.
        /// </summary>
        public override string Message
        {
            get { return message; }
        }
        #endregion

        #region Constructors
        public TendingComException(string headName, string exceptionMessage)
        {
            this.headName = headName;
            this.message = exceptionMessage;
        }
        #endregion
    }

    public class CRCMismatchException : ApplicationException
    {
        #region Constructors
        /// <summary>
        /// Carries no message or data of its own; only the exception type tells the catcher what
        /// failed.
        /// </summary>
        public CRCMismatchException() { }
        #endregion
    }
}

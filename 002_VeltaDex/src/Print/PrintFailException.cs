using System;

namespace VeltaDex.Print
{
    /// <summary>
    /// Failure raised for a print job. The message is kept in a separate field exposed through a
    /// new Message member.
    /// </summary>
    public class PrintFailException : ApplicationException
    {
        //----------------------------- Variables -----------------------------
        private string message;


        //----------------------------- Properties -----------------------------
        public string Message
        {
            get { return message; }
        }


        //----------------------------- Constructors -----------------------------
        public PrintFailException(string message)
        {
            this.message = message;
        }
    }

    public class ImageOutOfBoundsException : PrintFailException
    {
        public ImageOutOfBoundsException(string message) : base(message)
        {
        }
    }
}

using System;

namespace VeltaDex.Print
{
    /// <summary>
    /// Failure raised for a print job. The message goes to the base class, so it shows through an
    /// Exception reference too.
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
        public PrintFailException(string message) : base(message)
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

using System;

namespace VeltaDex.Motion
{
    /// <summary>
    /// Failure of the motion controller, such as a controller thread that stays busy too long.
    /// </summary>
    public class DMCMotionException : ApplicationException
    {
        public DMCMotionException(string message)
            : base(message)
        {
        }
    }
}

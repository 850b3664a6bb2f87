using System;

namespace VeltaDex.Image
{
    /// <summary>
    /// Image Line Scaling Exception. Is thrown when the target dpi is not scale multiple of the image dpi
    /// </summary>
    public class ImageLineScalingException : ApplicationException
    {
        public ImageLineScalingException(string message)
            : base(message)
        {
        }
    }
}

/*
 * Declares a sealed exception type whose four constructors each pass their arguments unchanged to
 * ApplicationException, adding no fields or behaviour.
 */
using System;
using System.Runtime.Serialization;

namespace VeltaDex.Global
{
    public sealed class SetItemAlreadyExistsException : ApplicationException
    {
        public SetItemAlreadyExistsException() : base() { }
        public SetItemAlreadyExistsException(string message) : base(message) { }
        public SetItemAlreadyExistsException(string message,
            Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Serialization constructor, invoked when a serialized instance is rebuilt; the base
        /// restores the stored state.
        /// </summary>
        public SetItemAlreadyExistsException(SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}

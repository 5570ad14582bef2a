/*
 * Serializable exception type that adds no members to Exception; each constructor forwards its
 * message, inner exception or serialization data to the base.
 */
using System;

namespace NorsaVex.Pkcs11
{
    [Serializable]
    public class PinException : Exception
    {
        public PinException() { }
        public PinException(string message) : base(message) { }
        public PinException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Formatter-based deserialization calls this constructor to rebuild the exception.
        /// </summary>
        protected PinException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}

/*
 * Declares an exception type that carries a message and an optional inner exception, and can be
 * rebuilt from serialized data.
 */
using System;

namespace NorsaVex.Pkcs11
{
    [System.Serializable]
    public class FireFoxException : Exception
    {
        public FireFoxException() { }
        public FireFoxException(string message) : base(message) { }
        public FireFoxException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Used during deserialization; the base Exception constructor restores the message and
        /// inner exception from the serialized data.
        /// </summary>
        protected FireFoxException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}

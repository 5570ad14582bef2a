using System;

namespace NorsaVex.Pkcs11
{
    /// <summary>
    /// A card error: the message is the translated text and ErrorCode the PKCS#11 result code (0
    /// when there is none).
    /// </summary>
    [Serializable]
    public class Pkcs11Exception : Exception
    {
        public int ErrorCode { get; private set; }

        public Pkcs11Exception(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public Pkcs11Exception(string message, int errorCode, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }
}

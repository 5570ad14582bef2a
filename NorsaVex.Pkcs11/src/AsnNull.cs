/*
 * Fixed two-byte NULL element: tag 5 followed by zero length.
 */
namespace NorsaVex.Pkcs11
{
    public class AsnNull : System.Security.Cryptography.AsnEncodedData
    {
        public AsnNull()
        {
            this.RawData = new byte[] { 5, 0 };
        }
    }
}

/*
 * Keeps an already encoded BIT STRING element's bytes as given, unparsed.
 */
namespace NorsaVex.Pkcs11
{
    public class AsnBitString : System.Security.Cryptography.AsnEncodedData
    {
        public AsnBitString(byte[] rawData)
        {
            this.RawData = rawData;
        }
    }
}

/*
 * Converts every distinguished-name value into a PrintableString, whatever its attribute
 * identifier.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace Converters
{
    internal class PrintableStringConverter : X509NameEntryConverter
    {
        public override Asn1Object GetConvertedValue(DerObjectIdentifier oid, string value)
        {
            return new DerPrintableString(value);
        }
    }
}

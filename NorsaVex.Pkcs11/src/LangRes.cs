/*
 * Fixed English messages for ASN.1 encoding errors, plus a carriage-return string matching the
 * line end of the Oid resource text.
 */
namespace NorsaVex.Pkcs11
{
    /// <summary>
    /// Texts of the ASN.1 classes.
    /// </summary>
    internal static class LangRes
    {
        internal const string PositiveInteger = "Only positive integers can be encoded.";
        internal const string CanNotDetectContextSpecific = "Can not detect the context-specific tag.";
        internal const string CanNotConvertOID = "Can not convert the OID: it needs at least two arcs.";
        internal const string ChrCr = "\r";
    }
}

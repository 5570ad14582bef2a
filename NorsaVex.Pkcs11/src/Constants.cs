/*
 * Holds the numeric PKCS#11 codes the library passes to and reads from the card, spread over small
 * static classes: object classes, key types, attribute types, a certificate type, the success
 * result and user types. ObjectAttributeTypes and ObjectClasses mostly alias ObjFlags entries
 * under readable names, but a few certificate attributes are defined only there. SlotFlags wraps a
 * token's flags word and exposes the locked-PIN bit as a property.
 */
namespace NorsaVex.Pkcs11
{
    /// <summary>
    /// PKCS#11 attribute types (CKA_*), object classes (CKO_*) and key types (CKK_*).
    /// </summary>
    public static class ObjFlags
    {
        public const uint CKO_DATA = 0x0;
        public const uint CKO_CERTIFICATE = 0x1;
        public const uint CKO_PUBLIC_KEY = 0x2;
        public const uint CKO_PRIVATE_KEY = 0x3;
        public const uint CKO_SECRET_KEY = 0x4;

        /// <summary>
        /// Key type value; it shares 0 with CKO_DATA and CKA_CLASS, so each code has meaning only
        /// next to the attribute it is stored under.
        /// </summary>
        public const uint CKK_RSA = 0x0;

        public const uint CKA_CLASS = 0x0;
        public const uint CKA_TOKEN = 0x1;
        public const uint CKA_PRIVATE = 0x2;
        public const uint CKA_LABEL = 0x3;
        public const uint CKA_APPLICATION = 0x10;
        public const uint CKA_VALUE = 0x11;
        public const uint CKA_KEY_TYPE = 0x100;
        public const uint CKA_ID = 0x102;
        public const uint CKA_SENSITIVE = 0x103;
        public const uint CKA_ENCRYPT = 0x104;
        public const uint CKA_DECRYPT = 0x105;
        public const uint CKA_WRAP = 0x106;
        public const uint CKA_UNWRAP = 0x107;
        public const uint CKA_SIGN = 0x108;
        public const uint CKA_VERIFY = 0x10A;
        public const uint CKA_MODULUS = 0x120;
        public const uint CKA_MODULUS_BITS = 0x121;
        public const uint CKA_PUBLIC_EXPONENT = 0x122;
        public const uint CKA_PRIVATE_EXPONENT = 0x123;
        public const uint CKA_PRIME_1 = 0x124;
        public const uint CKA_PRIME_2 = 0x125;
        public const uint CKA_EXPONENT_1 = 0x126;
        public const uint CKA_EXPONENT_2 = 0x127;
        public const uint CKA_COEFFICIENT = 0x128;
        public const uint CKA_EXTRACTABLE = 0x162;
        public const uint CKA_MODIFIABLE = 0x170;
    }

    public static class ObjectAttributeTypes
    {
        public const uint Class = ObjFlags.CKA_CLASS;
        public const uint Token = ObjFlags.CKA_TOKEN;
        public const uint Label = ObjFlags.CKA_LABEL;
        public const uint Value = ObjFlags.CKA_VALUE;
        /// <summary>
        /// These certificate attributes have no ObjFlags entry and are defined only here.
        /// </summary>
        public const uint CertificateType = 0x80;
        public const uint Issuer = 0x81;
        public const uint SerialNumber = 0x82;
        public const uint Subject = 0x101;
        public const uint Id = ObjFlags.CKA_ID;
        public const uint Modifiable = ObjFlags.CKA_MODIFIABLE;
    }

    public static class ObjectClasses
    {
        public const uint Certificate = ObjFlags.CKO_CERTIFICATE;
    }

    public static class CertificateType
    {
        /// <summary>
        /// A value stored under the CertificateType attribute, not an attribute type itself.
        /// </summary>
        public const uint X509_PUBLIC_KEY = 0x0;
    }

    public static class Flags
    {
        /// <summary>
        /// Result code of a successful call; any other value is an error code, such as those
        /// Tools.TranslateExceptionMessage maps to texts.
        /// </summary>
        public const uint CKR_OK = 0x0;
    }

    public static class UserType
    {
        public const uint CKU_SO = 0;
        public const uint User = 1;
    }

    /// <summary>
    /// Reads the token flags (CK_TOKEN_INFO.flags).
    /// </summary>
    public class SlotFlags
    {
        /// <summary>
        /// A single bit of the token flags word; the other bits are ignored.
        /// </summary>
        private const uint CKF_USER_PIN_LOCKED = 0x00040000;
        private readonly uint _flags;

        public SlotFlags(uint flags)
        {
            _flags = flags;
        }

        public bool UserPinLocked
        {
            // Masks out the one bit: flags 0x00040000 or 0x00040001 give true, and 0x00000001
            // gives false.
            get { return (_flags & CKF_USER_PIN_LOCKED) != 0; }
        }
    }
}

/*
 * Helpers shared by the ASN.1 classes: BitLength sizes OID arcs for base-128 encoding, and Parse
 * turns one complete encoded element into the wrapper class for its tag byte, as used when
 * AsnMultiple splits its content.
 */
using System;
using NorsaVex.Pkcs11;

namespace NorsaVex.Pkcs11
{
    public class Util
    {
        public Util() { }

        
        /// <summary>
        /// 渡した値を表現するのに必要なbit数を求める
        /// </summary>
        internal static int BitLength(ulong value)
        {
            try
            {
                if (value == 0) return 0;
                // The search keeps value>>min nonzero and value>>max zero; for 840 the midpoints
                // 32, 16, 8, 12, 10, 9 narrow it to min 9 and max 10, returning 10.
                int min = 0;
                int max = 64;

                //二分探索
                while (max - min > 1)
                {
                    int val = (min + max) / 2;
                    if ((value >> val) == 0)
                        max = val;
                    else
                        min = val;
                }

                return max;
            }
            catch (Exception e) { throw; }
        }

        public static System.Security.Cryptography.AsnEncodedData Parse(byte[] rawData)
        {
            try
            {

                // The first byte alone picks the class; an empty array throws here.
                switch (rawData[0])
                {
                    case 0x02:
                        return new AsnInteger(rawData);
                    case 0x03:
                        return new AsnBitString(rawData);
                    case 0x04:
                        return new AsnOctetString(rawData);
                    case 0x05:
                        return new AsnNull();
                    case 0x06:
                        return new AsnObjectIdentifier(rawData);
                    case 0x0C:
                        return new AsnUtf8String(rawData);
                    case 0x16:
                        return new AsnIa5String(rawData);
                    case 0x30:
                        return new AsnSequence(rawData);
                    case 0x31:
                        return new AsnSet(rawData);
                    default:
                        // Tags 0x80 to 0xBF become context-specific wrappers; any other unknown
                        // tag yields a plain AsnNull with the input discarded.
                        if(0x80 <= rawData[0] && rawData[0] < 0xC0)
                            return  new AsnContextSpecific(rawData);
                        return new AsnNull();
                }
            }
            catch (Exception e) { throw; }
        }
    }
}

/*
 * Builds and reads DER OCTET STRING elements (tag 4), treating the content as UTF-8 text through
 * Value or taking content bytes directly; the byte-array constructor keeps a complete element as
 * given.
 */
using System;
using System.Text;

namespace NorsaVex.Pkcs11
{
    public class AsnOctetString : System.Security.Cryptography.AsnEncodedData
    {
        public AsnOctetString(string value)
        {
            this.Value = value;
        }

        public AsnOctetString(byte[] rawData)
        {
            this.RawData=rawData;
        }

        /// <summary>
        /// Builds the element from raw content bytes, with no text conversion.
        /// </summary>
        public AsnOctetString(int p, byte[] value)

        {
            this.From(value);
        }

        public string Value
        {
            get
            {
                byte[] raw = this.RawData;
                // The length octets, in short or long form, give where the content starts and its
                // byte count.
                AsnLength length = new AsnLength(raw);
                return System.Text.Encoding.UTF8.GetString(raw, length.Offset, length.Value);
            }
            set
            {
                // Encoded as UTF-8, as the getter decodes it.
                byte[] v = System.Text.Encoding.UTF8.GetBytes(value);
                this.From(v);
            }
        }

        /// <summary>
        /// Writes tag 4, the length octets, then the content: "abc" gives 04 03 61 62 63, and 200
        /// bytes give 04 81 C8 then the bytes.
        /// </summary>
        private void From(byte[] ba)
        {
            try
            {
                AsnLength asnLength = new AsnLength(ba.Length);

                this.RawData = new byte[asnLength.Offset + ba.Length];
                this.RawData[0] = 4;
                int idx = 1;
                foreach (byte v in asnLength.RawData)
                {
                    this.RawData[idx] = v;
                    idx++;
                }
                foreach (byte v in ba)
                {
                    this.RawData[idx] = v;
                    idx++;
                }
            }
            catch (Exception e) { throw; }
        }
    }
}

/*
 * Builds and reads UTF8String elements, converting between a string and UTF-8 content behind the
 * tag and AsnLength octets; the byte-array constructor keeps a complete element as given.
 */
using System;
using System.Text;

namespace NorsaVex.Pkcs11
{
    public class AsnUtf8String : System.Security.Cryptography.AsnEncodedData
    {
        public AsnUtf8String(string value)
        {
            this.Value = value;
        }

        public AsnUtf8String(byte[] rawData)
        {
            this.RawData = rawData;
        }

        /// <summary>
        /// Builds from content bytes used as they are, without checking that they are valid UTF-8.
        /// </summary>
        public AsnUtf8String(int p, byte[] value)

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
                byte[] v = System.Text.Encoding.UTF8.GetBytes(value);
                this.From(v);
            }
        }

        private void From(byte[] ba)
        {
            try
            {
                // Length counts encoded bytes, not characters: "é" is two UTF-8 bytes, giving 0C
                // 02 C3 A9.
                int byteLength = ba.Length;

                AsnLength asnLength = new AsnLength(byteLength);

                this.RawData = new byte[asnLength.Offset + byteLength];
                // UTF8String is universal tag 12 (0x0C); Util.Parse maps the same tag back to this class.
                this.RawData[0] = 0x0C;
                int idx = 1;
                // Length octets go right after the tag, the content right after them.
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

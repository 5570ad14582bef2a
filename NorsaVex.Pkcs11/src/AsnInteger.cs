/*
 * Builds and reads DER INTEGER elements (tag 0x02) for non-negative values, either from an int or
 * from a hex string of content bytes. Building lays out the tag, then length octets from
 * AsnLength, then the big-endian content. The Value property decodes that content back to an int.
 */
using System;

namespace NorsaVex.Pkcs11
{
    public class AsnInteger : System.Security.Cryptography.AsnEncodedData
    {
        public AsnInteger(byte[] rawData)
            : base(rawData)
        {
        }

        public AsnInteger(int value)
        {
            this.Value = value;
        }

        public AsnInteger(string value)
        {
            try
            {
                // Two hex digits make one content byte, so an odd final digit is dropped; "012C"
                // gives 02 02 01 2C.
                AsnLength asnLength = new AsnLength(value.Length / 2);

                byte[] raw = new byte[asnLength.Offset + asnLength.Value];
                raw[0] = 0x02;
                for (int idx = 0; idx < asnLength.Length; idx++)
                {
                    raw[1 + idx] = asnLength.RawData[idx];
                }
                for (int v = 0; v < (value.Length / 2); v++)
                {
                    raw[asnLength.Offset + v] = byte.Parse(value.Substring(v * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }

                this.RawData = raw;
            }
            catch (Exception e) { throw; }
        }

        public int Value
        {
            get
            {
                byte[] raw = this.RawData;

                // Takes raw[1] itself as the content byte count, then sums bytes from last to
                // first with weights 1, 256, 65536: 02 02 01 2C gives 300.
                byte length = raw[1];
                int value = 0;
                for (byte idx = 0; idx < length; idx++)
                {
                    value += raw[1 + length - idx] * (int)Math.Pow(0x100, idx);
                }
                return value;
            }
            set
            {
                if (value < 0) throw new Exception(LangRes.PositiveInteger);
                byte length;
                if (value == 0 || value == 1)
                    length = 1;
                else
                    length = (byte)Math.Ceiling(Math.Log(value, 0x100));

                // A leading byte above 0x7F gets a zero byte in front, so 200 encodes as 02 02 00
                // C8 rather than reading as negative.
                if ((value / (int)Math.Pow(0x100, length - 1)) > 0x7f)
                {
                    length += 1;
                }

                byte[] raw = new byte[length + 2];
                raw[0] = 0x02;
                raw[1] = length;

                for (byte idx = 0; idx < length; idx++)
                {
                    raw[1 + length - idx] = (byte)((value / (int)Math.Pow(0x100, idx)) % 0x100);
                }
                this.RawData = raw;
            }
        }
    }
}

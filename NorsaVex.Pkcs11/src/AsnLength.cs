/*
 * Encodes and decodes DER length octets. An instance holds only the length octets in RawData,
 * while _Offset records where content starts in the whole element, counting the tag byte. The int
 * constructor encodes a length; the other constructors read one from a complete element whose tag
 * sits at the given start.
 */
using System;

namespace NorsaVex.Pkcs11
{
    public class AsnLength : System.Security.Cryptography.AsnEncodedData
    {
        

        public AsnLength(int value)
        {
            this.Value = value;
        }

        public AsnLength(System.Security.Cryptography.AsnEncodedData asnEncodedData)
        {
            this.From(asnEncodedData.RawData, 0);
        }

        public AsnLength(byte[] rawData)
        {
            this.From(rawData, 0);
        }

        public AsnLength(byte[] rawData, int start){
	        this.From(rawData, start);
        }

        /// <summary>
        /// Distance from the element's tag byte to its first content byte: 2 in short form, 2 plus
        /// the count of extra length bytes in long form.
        /// </summary>
        private int _Offset;

        public int Offset
        {
            get { return this._Offset; }
        }

        /// <summary>
        /// Count of length octets, the lead byte included, which callers copy right after the tag.
        /// </summary>
        public int Length
        {
            get { return this._Offset - 1; }
        }

        public int Value
        {
            get
            {
                byte[] raw = this.RawData;

                int value = 0;
                // A lead byte above 0x7F holds the count of following big-endian bytes: 82 01 2C
                // reads raw[2]=0x2C, then raw[1]=1 times 256, giving 300. The getter also resets
                // _Offset to match.
                if (raw[0] > 0x7f)
                {
                    byte length = (byte)(raw[0] - 0x80);
                    int weight = 1;
                    for (byte idx = 0; idx < length; idx++)
                    {
                        value += raw[length - idx] * weight;
                        weight *= 0x100;
                    }
                    this._Offset = length + 2;
                }
                else
                {
                    value = raw[0];
                    this._Offset = 2;
                }
                return value;
            }
            set
            {
                if (value < 128)
                {
                    this._Offset = 2;
                    this.RawData = new byte[1];
                    this.RawData[0] = (byte)value;
                }
                else
                {
                    // Values from 128 use long form with one to four bytes: 200 becomes 81 C8, 300
                    // becomes 82 01 2C.
                    int length = value < 0x100 ? 1 : value < 0x10000 ? 2 : value < 0x1000000 ? 3 : 4;
                    this.RawData = new byte[length + 1];
                    this.RawData[0] = (byte)(0x80 + length);
                    for (int idx = 0; idx < length; idx++)
                    {
                        this.RawData[length - idx] = (byte)(value % 0x100);
                        value /= 0x100;
                    }
                    this._Offset = 2 + length;
                }
            }
        }

        private void From(byte[] rawData, int start)
        {
            try
            {
                // The byte after the tag decides the form; a long-form lead byte and its following
                // bytes are copied whole, so Value can decode them.
                if (rawData[start + 1] < 0x80)
                {
                    this.RawData = new byte[1];
                    this.RawData[0] = rawData[start + 1];
                    this._Offset = 0x02;
                }
                else
                {
                    byte length = (byte)(rawData[start + 1] - 0x80);
                    this.RawData = new byte[length + 1];
                    this.RawData[0] = length;
                    for (int o = 0; o < (length + 1); o++)
                    {
                        this.RawData[o] = rawData[start + o + 1];
                    }
                    this._Offset = 0x02 + length;
                }
            }
            catch (Exception e) { throw; }
        }

    }
}

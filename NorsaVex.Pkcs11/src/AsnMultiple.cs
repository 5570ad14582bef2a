/*
 * Base for constructed elements whose content is a run of complete child elements, with SEQUENCE
 * (0x30), SET (0x31) and context-specific (0xA0) subclasses choosing the tag. The building
 * constructors store the tag, then From sums the children's RawData sizes, writes the tag and
 * length octets, and appends each child's bytes in order. Members walks the other way, slicing the
 * content into child elements with AsnLength and turning each into a typed wrapper through
 * Util.Parse. AsnIa5String, an IA5 text element, also lives here.
 */
using System;
using System.Text;

namespace NorsaVex.Pkcs11
{
    public abstract class AsnMultiple : System.Security.Cryptography.AsnEncodedData
    {


        public AsnMultiple(byte[] rawData)
        {
            this.RawData = rawData;
        }

        /// <summary>
        /// Tag written by From; the byte-array constructor leaves it zero, as its RawData already
        /// carries a tag.
        /// </summary>
        private readonly byte _identifier;

        public AsnMultiple(byte identifier, System.Security.Cryptography.AsnEncodedDataCollection asnEncodedDataCollection)
        {
            this._identifier = identifier;
            this.From(asnEncodedDataCollection);
        }

        public AsnMultiple(byte identifier, params System.Security.Cryptography.AsnEncodedData[] asnEncodedDatas)
        {
            this._identifier = identifier;
            System.Security.Cryptography.AsnEncodedDataCollection asnEncodedDataCollection = new System.Security.Cryptography.AsnEncodedDataCollection();
            foreach (System.Security.Cryptography.AsnEncodedData asnEncodedData in asnEncodedDatas)
            {
                asnEncodedDataCollection.Add(asnEncodedData);
            }
            this.From(asnEncodedDataCollection);
        }

        private void From(System.Security.Cryptography.AsnEncodedDataCollection asnEncodedDataCollection)
        {
            try
            {
                System.Security.Cryptography.AsnEncodedData asnEncodedData;
                // Two passes over the collection: the first only totals the children's encoded
                // sizes so the length octets and buffer can be sized before copying.
                int members = 0;
                System.Security.Cryptography.AsnEncodedDataEnumerator e = asnEncodedDataCollection.GetEnumerator();
                while (e.MoveNext())
                {
                    asnEncodedData = e.Current;
                    members += asnEncodedData.RawData.Length;
                }


                AsnLength asnLength = new AsnLength(members);

                // Children 02 01 05 and 05 00 total 5 bytes, giving 30 05 02 01 05 05 00 for a
                // sequence.
                byte[] raw = new byte[asnLength.Offset + members];
                raw[0] = this._identifier;
                byte[] encodedAsnLength = asnLength.RawData;
                for (int idx = 0; idx < asnLength.Length; idx++)
                {
                    raw[1 + idx] = encodedAsnLength[idx];
                }

                // Content starts right after the length octets; children are copied in enumeration
                // order.
                int rawIndex = asnLength.Offset;
                e = asnEncodedDataCollection.GetEnumerator();
                while (e.MoveNext())
                {
                    asnEncodedData = e.Current;
                    byte[] member = asnEncodedData.RawData;
                    for (int idx = 0; idx < member.Length; idx++)
                    {
                        raw[rawIndex] = member[idx];
                        rawIndex++;
                    }
                }

                this.RawData = raw;
            }
            catch (Exception ex) { throw; }

        }

        /// <summary>
        /// Parsed again on every read into a fresh collection; nested constructed children come
        /// back as their own wrappers, not expanded.
        /// </summary>
        public System.Security.Cryptography.AsnEncodedDataCollection Members
        {
            get
            {
                try
                {
                    System.Security.Cryptography.AsnEncodedDataCollection asnEncodedDataCollection = new System.Security.Cryptography.AsnEncodedDataCollection();

                    byte[] raw = this.RawData;
                    AsnLength length = new AsnLength(raw);

                    // eos is the index just past the content. For 30 05 02 01 05 05 00, Offset 2
                    // and Value 5 give a range of 2 through 6.
                    int eos = length.Offset + length.Value;
                    int index = length.Offset;
                    for (; index < eos; )
                    {
                        // Each child's tag is at index, so AsnLength reads its length octets at
                        // index+1; tags are taken as one byte.
                        AsnLength memberLength = new AsnLength(raw, index);

                        // Tag plus length octets plus content: 02 01 05 gives 1 + 1 + 1 = 3,
                        // moving index from 2 to 5, where 05 00 gives 2 and ends the loop at 7.
                        int newLength = 1 + memberLength.Length + memberLength.Value;
                        byte[] member = new byte[newLength];
                        for (int idx = 0; idx < newLength; idx++)
                            member[idx] = raw[index + idx];
                        index += newLength;

                        // Unknown tags come back from Util.Parse as an AsnNull, not as their own
                        // bytes.
                        System.Security.Cryptography.AsnEncodedData tmp = Util.Parse(member);
                        if (tmp != null) asnEncodedDataCollection.Add(tmp);
                    }

                    return asnEncodedDataCollection;
                }
                catch (Exception e) { throw; }

            }
        }

    }


    /// <summary>
    /// SEQUENCE wrapper; building joins the given elements under tag 0x30.
    /// </summary>
    public class AsnSequence : AsnMultiple
    {
        public AsnSequence(byte[] rawData) : base(rawData) { }

        private AsnSequence(System.Security.Cryptography.AsnEncodedDataCollection asnEncodedDataCollection)
            : base(0x30, asnEncodedDataCollection)
        {
        }

        public AsnSequence(params System.Security.Cryptography.AsnEncodedData[] asnEncodedDatas)
            : base(0x30, asnEncodedDatas)
        {
        }
    }

    /// <summary>
    /// SET wrapper; members are written in the order given, without sorting.
    /// </summary>
    public class AsnSet : AsnMultiple
    {
        public AsnSet(byte[] rawData) : base(rawData) { }

        private AsnSet(System.Security.Cryptography.AsnEncodedDataCollection asnEncodedDataCollection) : base(0x31, asnEncodedDataCollection) { }

        public AsnSet(params System.Security.Cryptography.AsnEncodedData[] asnEncodedDatas) : base(0x31, asnEncodedDatas) { }
    }

    /// <summary>
    /// Context-specific constructed wrapper; building uses tag 0xA0, while parsing accepts any tag
    /// Util.Parse routes here.
    /// </summary>
    public class AsnContextSpecific : AsnMultiple
    {
        public AsnContextSpecific(byte[] rawData)
            : base(rawData)
        {
        }

        private AsnContextSpecific(System.Security.Cryptography.AsnEncodedDataCollection asnEncodedDataCollection) : base(0xa0, asnEncodedDataCollection) { }

        public AsnContextSpecific(params System.Security.Cryptography.AsnEncodedData[] asnEncodedDatas) : base(0xa0, asnEncodedDatas) { }

        /// <summary>
        /// Tag byte minus 0x80, so a tag of 0x82 gives 2; null or empty RawData throws.
        /// </summary>
        public byte ContextSpecific
        {
            get
            {
                byte[] raw = this.RawData;
                if (raw != null && raw.Length != 0)
                {
                    return (byte)(raw[0] - 0x80);
                }
                else throw new Exception(LangRes.CanNotDetectContextSpecific);
            }
        }
    }


    /// <summary>
    /// IA5 text, tag 0x16, encoded and decoded as ASCII; reading takes the content's start and byte
    /// count from the length octets, in short or long form.
    /// </summary>
    public class AsnIa5String : System.Security.Cryptography.AsnEncodedData
    {
        public AsnIa5String(string value)
        {
            this.Value = value;
        }

        public AsnIa5String(byte[] rawData)
        {
            this.RawData = rawData;
        }

        /// <summary>
        /// Builds the element from content bytes given as is, with no ASCII conversion.
        /// </summary>
        public AsnIa5String(int p, byte[] value)

        {
            this.From(value);
        }

        public string Value
        {
            get
            {
                byte[] raw = this.RawData;
                AsnLength length = new AsnLength(raw);
                return System.Text.Encoding.ASCII.GetString(raw, length.Offset, length.Value);
            }
            set
            {
                byte[] v = System.Text.Encoding.ASCII.GetBytes(value);
                this.From(v);
            }
        }

        /// <summary>
        /// Lays out tag 0x16, then the length octets, then the content; empty input gives 16 00.
        /// </summary>
        private void From(byte[] ba)
        {
            try
            {
                AsnLength asnLength = new AsnLength(ba.Length);

                this.RawData = new byte[asnLength.Offset + ba.Length];
                this.RawData[0] = 0x16;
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

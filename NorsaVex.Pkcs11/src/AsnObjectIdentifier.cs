/*
 * Turns a dotted OID string into a DER OBJECT IDENTIFIER element (tag 6) and maps OID strings to
 * names from a resource table. Encoding writes the content into a MemoryStream, first the combined
 * first two arcs and then each later arc in base 128. It then wraps that content with the tag and
 * AsnLength octets. The byte-array constructor keeps given bytes without decoding, and the static
 * properties build a fresh element on each read.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using NorsaVex.Pkcs11.Properties;

namespace NorsaVex.Pkcs11
{
    public class AsnObjectIdentifier : System.Security.Cryptography.AsnEncodedData
    {
        public AsnObjectIdentifier(byte[] rawData)
            : base(rawData)
        {
        }

        /// <summary>
        /// Copies the Oid's friendly name, then encodes its dotted value.
        /// </summary>
        public AsnObjectIdentifier(System.Security.Cryptography.Oid oid)
        {
            this.FriendlyName = oid.FriendlyName;
            this.From(oid.Value);
        }

        public AsnObjectIdentifier(string value)
        {
            this.From(value);
        }

        public static AsnObjectIdentifier SignedData
        {
            get { return new AsnObjectIdentifier("1.2.840.113549.1.7.2"); }
        }

        public static AsnObjectIdentifier Sha1
        {
            get { return new AsnObjectIdentifier("1.3.14.3.2.26"); }
        }

        public static AsnObjectIdentifier Data
        {
            get { return new AsnObjectIdentifier("1.2.840.113549.1.7.1"); }
        }

        public static AsnObjectIdentifier Sha1WithRsaEncryption
        {
            get { return new AsnObjectIdentifier("1.2.840.113549.1.1.5"); }
        }

        public static AsnObjectIdentifier RsaEncryption
        {
            get { return new AsnObjectIdentifier("1.2.840.113549.1.1.1"); }
        }

        string _FriendlyName;

        public string FriendlyName
        {
            get { return this._FriendlyName; }
            set { this._FriendlyName = value; }
        }

        private void From(string oidValue)
        {
            this.FromValue(oidValue);
        }


        private void FromValue(string oidValue)
        {
            try
            {
                // Content is written to the stream first because its size, needed for the length
                // octets, is known only afterward.
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                this.From(ms, oidValue);
                ms.Position = 0;
                byte[] ba = new byte[ms.Length];
                ms.Read(ba, 0, ba.Length);
                ms.Close();

                AsnLength asnLength = new AsnLength(ba.Length);

                this.RawData = new byte[asnLength.Offset + ba.Length];
                this.RawData[0] = 6;
                for (int idx = 0; idx < asnLength.Length; idx++)
                {
                    this.RawData[1 + idx] = asnLength.RawData[idx];

                }
                for (int idx = 0; idx < ba.Length; idx++)
                {
                    this.RawData[asnLength.Offset + idx] = ba[idx];
                }
            }
            catch (Exception e) { throw; }
        }

        private void From(Stream s, string oidValue)
        {
            try
            {
                // Fewer than two arcs throws, and a non-numeric arc makes ToUInt64 throw.
                string[] split = oidValue.Split('.');
                if (split.Length < 2)
                {
                    throw new Exception(LangRes.CanNotConvertOID);
                }
                ulong[] uintSplit = new ulong[split.Length];
                for (int idx = 0; idx < split.Length; idx++)
                {
                    uintSplit[idx] = System.Convert.ToUInt64(split[idx]);
                }

                // The first two arcs share one byte as first*40+second: 1.2.840.113549 begins with
                // 42 (0x2A), then 840 gives 86 48 and 113549 gives 86 F7 0D.
                s.WriteByte((byte)(uintSplit[0] * 40 + uintSplit[1]));
                for (int idx = 2; idx < uintSplit.Length; idx++)
                {
                    this.From(s, uintSplit[idx]);
                }
            }
            catch (Exception e) { throw; }
        }

        private void From(Stream s, ulong value)
        {
            try
            {
                // Writes 7-bit groups from the most significant down, with the high bit set on all
                // but the last. 840 has 10 bits, so idx starts at 1, writing (840>>7)|0x80 = 0x86,
                // then 840&0x7F = 0x48. A zero arc skips the loop and writes one 00 byte.
                for (int idx = (Util.BitLength(value) - 1) / 7; idx > 0; idx--)
                {
                    s.WriteByte((byte)(((value >> (idx * 7)) & 0x7f) | 0x80));
                }

                s.WriteByte((byte)(value & 0x7f));

            }
            catch (Exception e) { throw; }
        }

        /// <summary>
        /// Name table built on the first GetOidName call and cached per instance.
        /// </summary>
        private StringDictionary _Oid;

        /// <summary>
        /// Looks up the given string, not this element's own OID, and returns an empty string when
        /// the table has no entry.
        /// </summary>
        public string GetOidName(string inOidStr)
        {
            try
            {
                if (this._Oid == null)
                {
                    string[] lineDelim = new string[] { LangRes.ChrCr };
                    this._Oid = new StringDictionary();
                    string[] lines = _Resources.Oid.Split(lineDelim, StringSplitOptions.None);
                    for (int idx = 0; idx < lines.Length; idx++)
                    {
                        // Each line is OID, comma, name, both trimmed; lines with no comma are
                        // skipped, and a repeated OID keeps its first name because the failing Add
                        // is ignored.
                        string[] oids = lines[idx].Split(',');
                        if (oids.Length >= 2)
                        {
                            try
                            {
                                this._Oid.Add(oids[0].Trim(), oids[1].Trim());
                            }
                            catch { }
                        }
                    }
                }

                if (this._Oid.ContainsKey(inOidStr))
                {
                    return this._Oid[inOidStr];
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception e) { throw; }
        }


    }
}

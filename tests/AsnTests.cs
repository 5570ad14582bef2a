/*
 * Unit tests that pin the ASN.1 classes of NorsaVex.Pkcs11 to exact DER bytes and check that
 * Util.Parse turns those bytes back into the matching class and value, in one test cross-checked
 * with BouncyCastle. A second class tests the card model table: ATR matching and the blacklist
 * message that is shown once per ATR.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using NorsaVex.Pkcs11;
using Xunit;

namespace Security.Tests
{
    public class AsnTests
    {
        [Fact]
        public void Sequence_members_read_back_as_the_values_put_in()
        {
            var sequence = new AsnSequence(new AsnInteger(5), new AsnObjectIdentifier("1.2.840.113549.1.1.5"),
                new AsnOctetString("abc"), new AsnUtf8String("Čakovec"), new AsnIa5String("a@b.hr"), new AsnNull());

            // The sequence is encoded and then parsed back from its raw bytes, so both directions
            // are checked at once; the OID member is compared by its encoding.
            var members = ((AsnSequence)Util.Parse(sequence.RawData)).Members.Cast<AsnEncodedData>().ToArray();

            Assert.Equal(6, members.Length);
            Assert.Equal(5, ((AsnInteger)members[0]).Value);
            Assert.Equal(new AsnObjectIdentifier("1.2.840.113549.1.1.5").RawData, members[1].RawData);
            Assert.Equal("abc", ((AsnOctetString)members[2]).Value);
            Assert.Equal("Čakovec", ((AsnUtf8String)members[3]).Value);
            Assert.Equal("a@b.hr", ((AsnIa5String)members[4]).Value);
            Assert.IsType<AsnNull>(members[5]);
        }

        [Fact]
        public void Long_form_lengths_encode_decode_and_keep_every_member()
        {
            var length = new AsnLength(300);
            // 300 is 0x012C, more than 127, so the long form is used: 0x82 says two length bytes
            // follow, then 0x01 0x2C.
            Assert.Equal(new byte[] { 0x82, 0x01, 0x2C }, length.RawData);
            // The expected 4 equals one tag byte plus these three length bytes.
            Assert.Equal(4, length.Offset);
            Assert.Equal(300, new AsnLength(new byte[] { 0x30, 0x82, 0x01, 0x2C }).Value);
            Assert.Equal(new byte[] { 0x81, 0xC8 }, new AsnLength(200).RawData);

            // Each AsnNull is two bytes (05 00), so 150 of them make 300 content bytes and the
            // same long-form header as above.
            var sequence = new AsnSequence(Enumerable.Range(0, 150).Select(i => (AsnEncodedData)new AsnNull()).ToArray());
            Assert.Equal(new byte[] { 0x30, 0x82, 0x01, 0x2C }, sequence.RawData.Take(4).ToArray());
            Assert.Equal(150, sequence.Members.Count);

            var text = new string('x', 200);
            Assert.Equal(text, new AsnOctetString(text).Value);
            Assert.Equal(text, new AsnUtf8String(text).Value);
            Assert.Equal(text, new AsnIa5String(text).Value);
        }

        [Fact]
        public void Integers_get_a_sign_byte_and_refuse_negatives()
        {
            // 255 has its top bit set, so a leading 0x00 keeps it positive in DER's
            // two's-complement integers; 127 fits in one byte.
            Assert.Equal(new byte[] { 0x02, 0x02, 0x00, 0xFF }, new AsnInteger(255).RawData);
            Assert.Equal(new byte[] { 0x02, 0x01, 0x7F }, new AsnInteger(127).RawData);
            Assert.Equal(new byte[] { 0x02, 0x01, 0x00 }, new AsnInteger(0).RawData);
            Assert.Equal(70000, new AsnInteger(new AsnInteger(70000).RawData).Value);
            // A string argument is read as hex digits: "0102" gives the bytes 01 02, whose top bit
            // is clear, so no sign byte is added.
            Assert.Equal(new byte[] { 0x02, 0x02, 0x01, 0x02 }, new AsnInteger("0102").RawData);

            var ex = Assert.Throws<Exception>(() => new AsnInteger(-1));
            Assert.Equal("Only positive integers can be encoded.", ex.Message);
        }

        [Fact]
        public void Object_identifiers_encode_arcs_in_base_128_and_need_two_arcs()
        {
            // Trace: the first two arcs join as 40×1+2 = 42 = 0x2A; 840 = 6×128+72 gives 0x86
            // 0x48, and 113549 = 6×16384+119×128+13 gives 0x86 0xF7 0x0D, the high bit marking
            // every byte of an arc but its last.
            Assert.Equal(new byte[] { 0x06, 0x06, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D }, new AsnObjectIdentifier("1.2.840.113549").RawData);
            // 2.5 joins as 40×2+5 = 85 = 0x55, and the one-byte arcs 4 and 0 follow unchanged.
            Assert.Equal(new byte[] { 0x06, 0x03, 0x55, 0x04, 0x00 }, new AsnObjectIdentifier("2.5.4.0").RawData);

            var ex = Assert.Throws<Exception>(() => new AsnObjectIdentifier("2"));
            Assert.Equal("Can not convert the OID: it needs at least two arcs.", ex.Message);
        }

        [Fact]
        public void Parse_picks_the_class_by_tag()
        {
            Assert.IsType<AsnBitString>(Util.Parse(new byte[] { 0x03, 0x02, 0x00, 0x01 }));
            Assert.IsType<AsnSet>(Util.Parse(new AsnSet(new AsnNull()).RawData));
            var context = Assert.IsType<AsnContextSpecific>(Util.Parse(new AsnContextSpecific(new AsnInteger(1)).RawData));
            // 0x20 is the constructed bit of a BER tag; this tag wraps a member.
            Assert.Equal(0x20, context.ContextSpecific);
            Assert.Equal(1, ((AsnInteger)context.Members[0]).Value);
            Assert.IsType<AsnContextSpecific>(Util.Parse(new byte[] { 0x81, 0x01, 0x00 }));
            // 0x13 is the universal PrintableString tag, and this assertion pins that Parse gives
            // it back as AsnNull.
            Assert.IsType<AsnNull>(Util.Parse(new byte[] { 0x13, 0x01, 0x41 }));
        }

        [Fact]
        public void Utf8String_is_universal_tag_12_both_ways()
        {
            // Bytes written here are read by BouncyCastle, and bytes BouncyCastle wrote are read
            // here, so both sides agree on tag 12.
            var written = Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(new AsnUtf8String("Čakovec").RawData);
            Assert.Equal("Čakovec", Assert.IsType<Org.BouncyCastle.Asn1.DerUtf8String>(written).GetString());

            var read = Util.Parse(new Org.BouncyCastle.Asn1.DerUtf8String("Zagreb").GetEncoded());
            Assert.Equal("Zagreb", Assert.IsType<AsnUtf8String>(read).Value);
        }

        [Fact]
        public void Oid_names_come_from_the_table()
        {
            var oid = AsnObjectIdentifier.Sha1WithRsaEncryption;
            Assert.Equal("sha1WithRSAEncryption", oid.GetOidName("1.2.840.113549.1.1.5"));
            Assert.Equal("CN", oid.GetOidName("2.5.4.3"));
            // An OID missing from the table gives an empty string, not null or an exception.
            Assert.Equal("", oid.GetOidName("1.2.3.4.5"));
        }
    }

    public class CardModelTests
    {
        [Fact]
        public void AtrEqual_ignores_spaces_and_case_but_not_one_byte()
        {
            var incard3 = CardInfo.Hid.Single(c => c.Name == "Incard 3.0");
            Assert.True(incard3.AtrEqual("3bdd18008131fe450031c0630135807 3c82110fd"));
            Assert.True(incard3.AtrEqual(" 3BDD18008131FE450031C06301358073C82110FD "));
            // The older Incard model's ATR, a different byte string, must not match.
            Assert.False(incard3.AtrEqual(CardInfo.Hid.Single(c => c.Name == "Incard 3.0 old").Atr));
            Assert.False(incard3.AtrEqual(null));
            Assert.True(CardInfo.Hid.Single(c => c.Name == "Incard 3.0 old").BlackListed);
        }

        [Fact]
        public void Blacklist_message_shows_once_per_atr()
        {
            // What has been shown is kept on the static class, so these calls depend on their
            // order: a repeat of an ATR gives false, a new ATR gives true; another test showing
            // one of these ATRs first would change the results.
            Assert.True(CardInfo.ShowBlaclilstMessage("3B DD 18 00 81 31 FE 45 80 31 46 56 5F 4E 45 4C 4F 55 50 55 41"));
            Assert.False(CardInfo.ShowBlaclilstMessage("3B DD 18 00 81 31 FE 45 80 31 46 56 5F 4E 45 4C 4F 55 50 55 41"));
            Assert.True(CardInfo.ShowBlaclilstMessage("3B DD 18 00 81 31 FE 45 00 31 C0 63 01 35 80 73 C8 21 10 FF"));
        }
    }
}

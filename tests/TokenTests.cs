/*
 * Runs the card library against the token from CardFixture, which the Card collection shares, so
 * these tests run one after another on the same slot. The tests cover driver choice by maker and
 * the certificate limit for each maker, slot events, certificate and key scans by ID, result codes
 * and PIN rules, the SO PIN object, key generation and import, CSRs and certificate installs,
 * deletion, the user certificate store and the browser install. The tests that create keys use
 * their own short IDs, so their entries, keyed by hyphenated hex, do not clash on the shared card.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Cryptware.NCryptoki;
using NorsaVex.Pkcs11;
using NorsaVex.Pkcs11.Properties;
using Xunit;
using X509Certificate = Cryptware.NCryptoki.X509Certificate;

namespace Security.Tests
{
    [Collection("Card")]
    public class TokenTests
    {
        readonly CardFixture _card;

        public TokenTests(CardFixture card)
        {
            _card = card;
        }

        [Fact]
        public void Drivers_load_by_maker_and_limit_certificates_per_maker()
        {
            Assert.Equal(Manufacturer.Bit4Id, _card.CryptokiFile.Manufacturer);
            Assert.Equal("bit4ipki.dll", _card.CryptokiFile.FileName);
            // Reinitialising with four other makers is expected to leave exactly one driver in the
            // list.
            Pkcs11.InitCryptokiFiles(new[] { Manufacturer.Hid, Manufacturer.Utimaco, Manufacturer.Oberthur, Manufacturer.Gemalto });
            Assert.Single(Pkcs11.CryptokiFileList);

            // Every file is passed with the same maker, yet the results differ by path, so
            // GetManufacturer decides from the file name and not from the maker field.
            Func<string, Manufacturer> maker = name => Pkcs11.GetManufacturer(new CryptokiFile(null, name, Manufacturer.Utimaco));
            Assert.Equal(Manufacturer.Gemalto, maker(@"(x86)\Gemplus\GemSAFE Libraries\gclib.dll"));
            Assert.Equal(Manufacturer.Bit4Id, maker("bit4ipki.dll"));
            Assert.Equal(Manufacturer.Hid, maker(@"CRYPTOKI2_LIBRARIES\BixIDPROT.dll"));
            Assert.Equal(Manufacturer.Oberthur, maker(@"Oberthur_SHARE_CryptoKi_1.3.285.191911\otp11.dll"));
            Assert.Equal(Manufacturer.Utimaco, maker(@"EIToken\slib\CryptoCardPKCS.dll"));

            // The limits follow from these pairs: 8 is too many for gclib.dll but 7 is not, 5 is
            // too many for BixIdprot.dll but 4 is not, 6 and 3 are over the limits for
            // bit4ipki.dll and otp11.dll, and CryptoCardPKCS.dll allows even 1000.
            Func<string, int, bool> tooMany = (name, num) => _card.Slot.TooManyCertificates(num, new CryptokiFile(null, name, Manufacturer.Utimaco));
            Assert.True(tooMany("gclib.dll", 8));
            Assert.False(tooMany("gclib.dll", 7));
            Assert.True(tooMany("bit4ipki.dll", 6));
            // The name is cased differently from BixIDPROT.dll but is still recognised, since 5
            // counts as too many here.
            Assert.True(tooMany("BixIdprot.dll", 5));
            Assert.False(tooMany("BixIdprot.dll", 4));
            Assert.True(tooMany("otp11.dll", 3));
            Assert.False(tooMany("CryptoCardPKCS.dll", 1000));
        }

        [Fact]
        public void Slot_events_report_the_token_and_polling_skips_no_event()
        {
            var added = new List<Slot>();
            var other = 0;
            SlotEvents.SlotAddedDelegate onAdded = (slot, cryptoki) => added.Add(slot);
            SlotEvents.SlotRemovedDelegate onRemoved = slot => other++;
            SlotEvents.SlotListRefreshDelegate onRefresh = cryptoki => other++;
            SlotEvents.SlotAdded += onAdded;
            try
            {
                // The first search raises SlotAdded for the slots that are present, the fixture's
                // slot among them.
                SlotEvents.OnInitSearchAndAddSlots();
                Assert.Contains(added, s => s.SlotID == _card.Slot.SlotID);

                added.Clear();
                SlotEvents.SlotRemoved += onRemoved;
                SlotEvents.SlotListRefresh += onRefresh;
                // The polling thread runs for 2.6 seconds while no card is inserted or removed, so
                // none of the handlers may be called.
                SlotEvents.Start();
                Thread.Sleep(2600);
                SlotEvents.Abort();
                // The thread field is private and static, so reflection reads it to check that
                // Abort lets the thread end within five seconds.
                var thread = (Thread)typeof(SlotEvents).GetField("SearchingSlotEventsThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                Assert.True(thread.Join(5000));
                Assert.Empty(added);
                Assert.Equal(0, other);
            }
            finally
            {
                // The events are static, so the handlers are detached even when an assert fails,
                // which keeps them from counting in later tests.
                SlotEvents.SlotAdded -= onAdded;
                SlotEvents.SlotRemoved -= onRemoved;
                SlotEvents.SlotListRefresh -= onRefresh;
            }
        }

        [Fact]
        public void Scans_list_the_certificates_and_keys_by_hyphenated_id()
        {
            var session = _card.LoggedInSession();
            // The ID s6 is stored as its ASCII bytes, which the scans key as 73-36.
            var pair = session.GenerateRsaKeyPair("scan", 1024, id: "s6");
            session.InstallCertificate(CardFixture.CertificateFor(pair.RsaPublicKey, "CN=Scan"), "Scan", "s6");

            Dictionary<string, PrivateKey> privateKeys;
            var certificates = session.ScanCertificates(out privateKeys).ToList();

            var certificate = certificates.Single(c => c.Label == "Scan");
            Assert.Equal("73-36", BitConverter.ToString(certificate.ID));
            Assert.Equal(pair.RsaPrivateKey.Modulus, ((RSAPrivateKey)privateKeys["73-36"]).Modulus);
            Assert.Equal("scan", session.ScanPublicKeys()["73-36"].Label);
            // At least this test's certificate and its two keys are present.
            Assert.True(Pkcs11.ListObjects(session).Count >= 3);
            Assert.False(Pkcs11.UserPinLocked(session));
            Assert.Throws<Exception>(() => Pkcs11.ScanCertificates(null, out privateKeys));
        }

        [Fact]
        public void Card_results_other_than_ok_throw_with_the_text_and_code()
        {
            // Result 0 is ok, so nothing is thrown.
            Pkcs11.CheckResult(0);
            var session = Pkcs11.OpenSession(_card.Slot);
            // In PKCS#11 the login state is shared by all sessions of an application, so the
            // session is logged out first; otherwise the login with the wrong PIN would not reach
            // the card.
            if (session.IsLoggedIn) session.Logout();

            var ex = Assert.Throws<Pkcs11Exception>(() => Pkcs11.CheckResult(session.Login(UserType.User, "0000")));
            // The message is the text for the code followed by the code in decimal, 160.
            Assert.Equal(ResourcesCommon.CKR_PIN_INCORRECT + " 160", ex.Message);
            Assert.Equal(160, ex.ErrorCode);
            // For 0xB3 the generic error text is used, with the code printed in decimal as 179;
            // any other exception keeps its own message.
            Assert.Equal(ResourcesCommon.Error + " 179", Tools.TranslateException(new CryptokiException(0xB3)));
            Assert.Equal("plain", Tools.TranslateException(new InvalidOperationException("plain")));
        }

        [Fact]
        public void New_pins_must_match_be_digits_and_not_be_trivial()
        {
            Tools.CheckPins("1357", "1357");
            Assert.Equal(ResourcesCommon.NewPin_PinsDoNotMatch, Assert.Throws<PinException>(() => Tools.CheckPins("1357", "1358")).Message);
            Assert.Equal(ResourcesCommon.NewPin_WrongCharacter, Assert.Throws<PinException>(() => Tools.CheckPins("13a7", "13a7")).Message);
            // 1111, 1234 and 4321 are each refused as unsafe.
            foreach (var pin in new[] { "1111", "1234", "4321" })
                Assert.Equal(ResourcesCommon.NewPin_UnsafePin, Assert.Throws<PinException>(() => Tools.CheckPins(pin, pin)).Message);
        }

        [Fact]
        public void So_pin_object_is_stored_private_found_and_cleared()
        {
            var session = _card.LoggedInSession();
            // The eight bytes are stored as a data object, which FindSoPinObject then finds, after
            // which FoundSoPin is true.
            var created = session.CreateSoPinObject(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

            Assert.Equal(ObjFlags.CKO_DATA, created.Class);
            Assert.NotNull(session.FindSoPinObject());
            Assert.True(Pkcs11.FoundSoPin);
            session.ClearSoPinObject();
            Assert.Null(session.FindSoPinObject());

            // A plain data object and a secret key labelled SO_PIN are created by hand, and the
            // search with true must return the secret key.
            session.Objects.Create(new CryptokiCollection { new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_DATA), new ObjectAttribute(ObjFlags.CKA_LABEL, "before") });
            session.Objects.Create(new CryptokiCollection { new ObjectAttribute(ObjFlags.CKA_CLASS, ObjFlags.CKO_SECRET_KEY), new ObjectAttribute(ObjFlags.CKA_KEY_TYPE, 0x10u),
                new ObjectAttribute(ObjFlags.CKA_VALUE, new byte[] { 1, 2, 3, 4 }), new ObjectAttribute(ObjFlags.CKA_LABEL, "SO_PIN") });
            Assert.Equal("SO_PIN", Assert.IsType<SecretKey>(session.FindSoPinObject(true)).Label);
        }

        [Fact]
        public void Key_pairs_are_generated_and_imported_on_the_card()
        {
            var session = _card.LoggedInSession();
            // The ID argument k8 becomes the bytes of its two characters on the private key.
            var pair = session.GenerateRsaKeyPair("keyname", 1024, id: "k8", privateExtractable: true);
            Assert.Equal("keyname", pair.RsaPublicKey.Label);
            Assert.Equal("keyname", pair.RsaPrivateKey.Label);
            Assert.Equal(new byte[] { (byte)'k', (byte)'8' }, pair.RsaPrivateKey.ID);
            // A third argument sets the private key's label in place of the key name.
            Assert.Equal("label", session.GenerateRsaKeyPair("keyname", 1024, "label").RsaPrivateKey.Label);

            // GenerateKeyPair returns two keys, and the digital signature variant holds the
            // private key at index 1.
            Assert.Equal(2, session.GenerateKeyPair("old", "k8b", 1024).Length);
            var signature = session.GenerateKeyPairDigitalSignature("sig", "k8c", 1024);
            Assert.IsType<RSAPrivateKey>(signature[1]);

            var rsa = new RSACryptoServiceProvider(1024);
            // Importing .NET parameters without an ID gives the keys a 32-byte ID.
            var imported = session.ImportRsaKeyPair(rsa.ExportParameters(true), "imported");
            Assert.Equal(rsa.ExportParameters(false).Modulus, imported.RsaPrivateKey.Modulus);
            Assert.Equal(32, imported.RsaPublicKey.ID.Length);

            // The copy carries the source's modulus and private exponent under the new ID k8d.
            var copy = session.ImportRsaKeyPair(pair, "copy", "k8d", privateKeyExtractable: true);
            Assert.Equal(pair.RsaPrivateKey.Modulus, copy.RsaPrivateKey.Modulus);
            Assert.Equal(pair.RsaPrivateKey.PrivateExponent, copy.RsaPrivateKey.PrivateExponent);
        }

        [Fact]
        public void Csr_with_existing_keys_uses_printable_strings_and_the_certificate_installs()
        {
            var session = _card.LoggedInSession();
            var pair = session.GenerateRsaKeyPair("csr", 1024, id: "c9");
            // With the key pair passed in, the converter is expected to write every subject value
            // as a PrintableString, which the loop below checks one RDN at a time.
            var der = session.GenerateCsr("CN=Ivo Ivić, O=Firma, C=HR", new Key[] { pair.RsaPublicKey, pair.RsaPrivateKey }, new Converters.PrintableStringConverter());

            var request = new Org.BouncyCastle.Pkcs.Pkcs10CertificationRequest(der);
            Assert.True(request.Verify());
            var subject = (Org.BouncyCastle.Asn1.Asn1Sequence)request.GetCertificationRequestInfo().Subject.ToAsn1Object();
            foreach (Org.BouncyCastle.Asn1.Asn1Set rdn in subject)
                Assert.IsType<Org.BouncyCastle.Asn1.DerPrintableString>(((Org.BouncyCastle.Asn1.Asn1Sequence)rdn[0])[1]);

            var certificate = CardFixture.CertificateFor(pair.RsaPublicKey, "CN=Installed");
            var installed = Assert.IsType<X509Certificate>(session.InstallCertificate(certificate, "Installed", "c9"));
            var structure = Org.BouncyCastle.Asn1.X509.X509CertificateStructure.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(certificate.RawData));
            // InstallCertificate must store the issuer and the serial number as the DER encodings
            // taken from the certificate.
            Assert.Equal(structure.Issuer.GetEncoded(), installed.Attributes[ObjectAttributeTypes.Issuer].AttributeValue);
            Assert.Equal(structure.SerialNumber.GetEncoded(), installed.Attributes[ObjectAttributeTypes.SerialNumber].AttributeValue);
            Dictionary<string, PrivateKey> keys;
            Assert.Contains(session.ScanCertificates(out keys), c => c.CertificateValue.SequenceEqual(certificate.RawData));
        }

        [Fact]
        public void Deleting_a_certificate_removes_its_keys_and_leaves_others()
        {
            var session = _card.LoggedInSession();
            var pair = session.GenerateRsaKeyPair("delete", 1024, id: "d10");
            var other = session.GenerateRsaKeyPair("keep", 1024, id: "k10");
            var certificate = CardFixture.CertificateFor(pair.RsaPublicKey, "CN=Delete");
            session.InstallCertificate(certificate, "Delete", "d10");

            // The certificate goes together with the keys that share its ID d10, which is 64-31-30
            // in scans, while the k10 key, 6B-31-30, stays.
            session.DeleteCertificateAndKeys(certificate);

            Dictionary<string, PrivateKey> privateKeys;
            Assert.DoesNotContain(session.ScanCertificates(out privateKeys), c => c.Label == "Delete");
            Assert.False(privateKeys.ContainsKey("64-31-30"));
            Assert.False(session.ScanPublicKeys().ContainsKey("64-31-30"));
            Assert.True(privateKeys.ContainsKey("6B-31-30"));
        }

        [Fact]
        public void Certificates_go_to_the_user_store_and_cn_is_read()
        {
            var session = _card.LoggedInSession();
            var pair = session.GenerateRsaKeyPair("store", 1024, id: "st11");
            var certificate = CardFixture.CertificateFor(pair.RsaPublicKey, "CN=Store Test, O=Firma");
            var onCard = (X509Certificate)session.InstallCertificate(certificate, "Store", "st11");

            // The certificate is expected exactly once under CurrentUser My, found by its
            // thumbprint, and is then removed so the store keeps no copy from this test.
            Pkcs11.AddCertificatesToStore(onCard, pair.RsaPrivateKey);

            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false));
            store.Remove(certificate);
            store.Close();
            Assert.Equal("Store Test", Pkcs11.GetCn(certificate.SubjectName));
            // A name without a CN gives an empty string, not null.
            Assert.Equal("", Pkcs11.GetCn(new X500DistinguishedName("O=Firma")));
        }

        /// <summary>
        /// Under MONO_IOMAP=all the code's Windows paths resolve here; the driver copy goes to a
        /// fresh application data folder.
        /// </summary>
        [Fact]
        public void Firefox_without_a_profile_is_refused()
        {
            // A new random folder name means no browser profile can exist there.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "norsavex-appdata-" + Guid.NewGuid()));
            try
            {
                // The refusal comes both with and without the last argument, for a system library
                // path and for a library under the base directory.
                var ex = Assert.Throws<FireFoxException>(() => FireFox.InstallToFirefox("/usr/lib/softhsm/libsofthsm2.so", Manufacturer.Bit4Id, false));
                Assert.Equal(ResourcesCommon.Firefox_NoProfile, ex.Message);
                var library = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + @"\bit4ipki.dll";
                ex = Assert.Throws<FireFoxException>(() => FireFox.InstallToFirefox(library, Manufacturer.Bit4Id));
                Assert.Equal(ResourcesCommon.Firefox_NoProfile, ex.Message);
            }
            finally
            {
                // Cleared so that later tests use the default configuration folder.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            }
        }
    }
}

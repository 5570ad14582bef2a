/*
 * Test fixture that builds a fresh SoftHSM2 token with a shell script and loads it through the
 * Pkcs11 class as the Bit4Id driver, once for all tests in the "Card" collection. Tests take its
 * slot, open sessions logged in with the fixed PINs, and make throwaway certificates with
 * BouncyCastle.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Cryptware.NCryptoki;
using NorsaVex.Pkcs11;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A fresh SoftHSM2 token, made by stubs/card/make-card.sh, loaded once through the library as
    /// the Bit4Id driver (a bit4ipki.dll link beside the tests).
    /// </summary>
    public class CardFixture
    {
        public const string UserPin = "1234";
        public const string SoPin = "12345678";
        public const string Label = "NorsaVex card";

        public CardFixture()
        {
            // The process id in the folder name keeps test runs going at the same time from
            // sharing a token.
            var cardDir = Path.Combine(Path.GetTempPath(), "norsavex-card-" + Process.GetCurrentProcess().Id);
            var script = Process.Start(new ProcessStartInfo("bash",
                string.Join(" ", Path.Combine(RepoRoot, "stubs/card/make-card.sh"), cardDir, UserPin, SoPin, AppDomain.CurrentDomain.BaseDirectory, "bit4ipki.dll"))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the redirected output to the end before WaitForExit keeps the script from
            // blocking on a full pipe.
            script.StandardOutput.ReadToEnd();
            script.WaitForExit();
            Assert.Equal(0, script.ExitCode);
            // Set before the library is loaded, so SoftHSM2 reads this token's configuration when
            // it initialises.
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(cardDir, "softhsm2.conf"));

            Pkcs11.InitCryptokiFiles(new[] { Manufacturer.Bit4Id });
            CryptokiFile = Pkcs11.CryptokiFileList.Single();
            // Single throws unless exactly one slot holds a token with this label.
            Slot = CryptokiFile.Cryptoki.ActiveSlots.Single(s => s.Token.Info.Label == Label);
        }

        public CryptokiFile CryptokiFile { get; private set; }
        public Slot Slot { get; private set; }

        public Session LoggedInSession()
        {
            var session = Pkcs11.OpenSession(Slot);
            int rv = session.Login(UserType.User, UserPin);
            // 0x100 is CKR_USER_ALREADY_LOGGED_IN: PKCS#11 login state is shared by a token's
            // sessions, so a second session finds the user already logged in.
            Assert.True(rv == 0 || rv == 0x100, "login " + rv);
            return session;
        }

        /// <summary>
        /// The checkout's top folder, where Security.sln stands.
        /// </summary>
        public static string RepoRoot
        {
            get
            {
                var root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "Security.sln")))
                    root = Path.GetDirectoryName(root.TrimEnd('/'));
                return root;
            }
        }

        /// <summary>
        /// A certificate for a card key, issued by a key pair made here.
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Certificate2 CertificateFor(RSAPublicKey key, string subject)
        {
            // Modulus and exponent come off the card as unsigned big-endian bytes, hence the sign
            // argument 1.
            return Certificate(new RsaKeyParameters(false, new BigInteger(1, key.Modulus), new BigInteger(1, key.PublicExponent)), subject, DateTime.UtcNow.AddYears(1));
        }

        /// <summary>
        /// A certificate for the given public key (a new key pair's when null), signed by a key pair
        /// made here.
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate(AsymmetricKeyParameter publicKey, string subject, DateTime notAfter)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            // A new 1024-bit issuer is made on each call, so two certificates issued by "CN=Test
            // CA" do not share an issuer key.
            AsymmetricCipherKeyPair issuer = generator.GenerateKeyPair();
            var certificate = new X509V3CertificateGenerator();
            certificate.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            certificate.SetIssuerDN(new X509Name("CN=Test CA"));
            certificate.SetSubjectDN(new X509Name(subject));
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-30));
            certificate.SetNotAfter(notAfter);
            // With no key given, the certificate carries the issuer's own public key and is so
            // self-signed.
            certificate.SetPublicKey(publicKey ?? issuer.Public);
            var der = certificate.Generate(new Asn1SignatureFactory("SHA256WithRSA", issuer.Private)).GetEncoded();
            return new System.Security.Cryptography.X509Certificates.X509Certificate2(der);
        }
    }

    /// <summary>
    /// Tests marked [Collection("Card")] share the one CardFixture that xUnit creates for this
    /// collection.
    /// </summary>
    [CollectionDefinition("Card")]
    public class CardCollection : ICollectionFixture<CardFixture>
    {
    }
}

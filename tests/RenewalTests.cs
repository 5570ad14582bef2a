/*
 * Runs the certificate renewal flow from start to end against a local service process. An old card
 * key signs the serial number of its own certificate, and the service accepts that signature,
 * issues a certificate for a CSR made on the card and registers it. A signature made with a
 * different key is then refused. StartService must run before any call to the service, and the
 * process is ended in finally so no test leaves it running.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Configuration;
using System.Text;
using Cryptware.NCryptoki;
using NorsaVex.Pkcs11;
using VelreTix.CertificateRenewalService;
using VelreTix.Helpers;
using Xunit;

namespace Security.Tests
{
    [Collection("Card")]
    public class RenewalTests
    {
        readonly CardFixture _card;

        public RenewalTests(CardFixture card)
        {
            _card = card;
        }

        /// <summary>
        /// Starts the renewal stand-in at the port of the program's endpoint setting.
        /// </summary>
        static Process StartService()
        {
            // The port comes from the CertificateRenewalSoap client endpoint in the configuration,
            // so the service listens where the program's renewal client connects.
            var client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            var port = client.Endpoints.Cast<ChannelEndpointElement>().Single(e => e.Name == "CertificateRenewalSoap").Address.Port;
            var exe = Directory.GetFiles(Path.Combine(CardFixture.RepoRoot, "stubs/CertificateRenewalService/bin"), "CertificateRenewalService.exe", SearchOption.AllDirectories).First();
            var service = Process.Start(new ProcessStartInfo("mono", exe + " " + port)
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // Reading the first line blocks until the service reports that it is listening, so no
            // call is sent before it can take one.
            Assert.StartsWith("Listening on", service.StandardOutput.ReadLine());
            return service;
        }

        byte[] SignSerial(Session session, X509Certificate2 certificate, string keyId)
        {
            Dictionary<string, PrivateKey> privateKeys;
            session.ScanCertificates(out privateKeys);
            // ScanCertificates keys private keys by the hyphenated hex of their ID bytes, so r5 is
            // looked up as 72-35.
            session.SignInit(Mechanism.SHA1_RSA_PKCS, privateKeys[BitConverter.ToString(Encoding.ASCII.GetBytes(keyId))]);
            // What gets signed is the ASCII form of the certificate's serial number string, using
            // SHA-1 with RSA.
            return session.Sign(Encoding.ASCII.GetBytes(certificate.SerialNumber));
        }

        [Fact]
        public void Renewal_through_the_service_gives_a_certificate_for_the_new_card_key()
        {
            var service = StartService();
            try
            {
                var session = _card.LoggedInSession();
                var old = session.GenerateRsaKeyPair("old", 1024, id: "r5");
                var oldCert = CardFixture.CertificateFor(old.RsaPublicKey, "CN=Ana Horvat, O=Firma, C=HR");
                session.InstallCertificate(oldCert, "old", "r5");
                var signature = SignSerial(session, oldCert, "r5");

                Assert.Equal(HttpStatusCode.OK, CertRenewal.Authenticate(oldCert, signature));
                Key[] keys;
                var csr = session.GenerateCsr(oldCert.Subject, "r5new", out keys, 1024);
                var newCert = new X509Certificate2(Convert.FromBase64String(CertRenewal.GetCertificate(oldCert, signature, Convert.ToBase64String(csr))));

                // X509Name.Equivalent compares names part by part, so the same subject in a
                // different text format still matches.
                Assert.True(new Org.BouncyCastle.Asn1.X509.X509Name(newCert.Subject).Equivalent(new Org.BouncyCastle.Asn1.X509.X509Name(oldCert.Subject)));
                var newKey = (System.Security.Cryptography.RSACryptoServiceProvider)newCert.PublicKey.Key;
                // The issued certificate must carry the public key that was generated for the CSR.
                Assert.Equal(((RSAPublicKey)keys[0]).Modulus, newKey.ExportParameters(false).Modulus);
                Assert.NotNull(session.InstallCertificate(newCert, newCert.Subject, "r5new"));
                Assert.Equal(HttpStatusCode.OK, CertRenewal.RegisterCertToActivId(newCert.RawData, oldCert.RawData, signature));

                // A signature made with the new key does not match the old certificate, and the
                // service answers Forbidden to both calls.
                var otherSignature = SignSerial(session, oldCert, "r5new");
                Assert.Equal(HttpStatusCode.Forbidden, CertRenewal.Authenticate(oldCert, otherSignature));
                var refused = Assert.Throws<Exception>(() => CertRenewal.GetCertificate(oldCert, otherSignature, Convert.ToBase64String(csr)));
                Assert.Equal(HttpStatusCode.Forbidden.ToString(), refused.Message);
            }
            finally
            {
                // After standard input is closed the test waits up to five seconds, then kills the
                // process if it is still running.
                service.StandardInput.Close();
                if (!service.WaitForExit(5000))
                    service.Kill();
            }
        }
    }
}

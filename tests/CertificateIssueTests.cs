/*
 * Generates a key pair and a PKCS#10 request on the shared card session, then uses BouncyCastle to
 * check that the request's signature verifies and that the request keeps its subject and key
 * labels.
 */
using Cryptware.NCryptoki;
using NorsaVex.Pkcs11;
using Org.BouncyCastle.Pkcs;
using Xunit;

namespace Security.Tests
{
    [Collection("Card")]
    public class CertificateIssueTests
    {
        readonly CardFixture _card;

        public CertificateIssueTests(CardFixture card)
        {
            _card = card;
        }

        [Fact]
        public void GenerateCsr_on_the_card_verifies_and_carries_the_subject()
        {
            var session = _card.LoggedInSession();
            Key[] keys;
            // The test expects keys[1] to take its label, 12345, from the subject's SERIALNUMBER
            // value rather than from the csr1 argument.
            var der = session.GenerateCsr("CN=Ana Horvat, O=Firma, C=HR, SERIALNUMBER=12345", "csr1", out keys, 1024);

            var request = new Pkcs10CertificationRequest(der);
            Assert.True(request.Verify());
            // BouncyCastle prints the subject without the spaces after the commas.
            Assert.Equal("CN=Ana Horvat,O=Firma,C=HR,SERIALNUMBER=12345", request.GetCertificationRequestInfo().Subject.ToString());
            Assert.IsType<RSAPublicKey>(keys[0]);
            Assert.Equal("12345", keys[1].Label);
        }
    }
}

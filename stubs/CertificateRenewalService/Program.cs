// Stand-in for the certificate renewal SOAP service (CertificateRenewalSoap in the program's
// Reference.cs), which can't be had here. It serves Authenticate, GetCertificate and
// RegisterNewCertificateToActivId over SOAP 1.1 on 127.0.0.1, checks every signature for real and
// issues certificates with a CA key pair that it makes at start.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using VelreTix.CertificateRenewalService;

namespace CertificateRenewalService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, Namespace = "http://tempuri.org/")]
    public class RenewalService : CertificateRenewalSoap
    {
        static readonly SecureRandom Random = new SecureRandom();
        readonly AsymmetricCipherKeyPair _ca;
        readonly X509Name _caName = new X509Name("CN=Renewal Stand-in CA");

        public RenewalService()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(Random, 2048));
            _ca = generator.GenerateKeyPair();
            Registered = new List<byte[]>();
        }

        /// <summary>New certificates registered to the old ones' holders.</summary>
        public List<byte[]> Registered { get; private set; }

        /// <summary>
        /// The signature must be SHA1 RSA PKCS#1 over the old certificate's serial number (ASCII
        /// hex), made with that certificate's key.
        /// </summary>
        static bool Proves(byte[] oldCertificate, byte[] signature)
        {
            try
            {
                var certificate = new X509CertificateParser().ReadCertificate(oldCertificate);
                var verifier = SignerUtilities.GetSigner("SHA1withRSA");
                verifier.Init(false, certificate.GetPublicKey());
                var serial = Encoding.ASCII.GetBytes(new X509Certificate2(oldCertificate).SerialNumber);
                verifier.BlockUpdate(serial, 0, serial.Length);
                return verifier.VerifySignature(signature);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public AuthenticateResponse Authenticate(AuthenticateRequest request)
        {
            var status = Proves(request.Body.certificate, request.Body.signature) ? HttpStatusCode.OK : HttpStatusCode.Forbidden;
            return new AuthenticateResponse(new AuthenticateResponseBody(status));
        }

        public GetCertificateResponse GetCertificate(GetCertificateRequest request)
        {
            if (!Proves(request.Body.certificate, request.Body.signature))
                return new GetCertificateResponse(new GetCertificateResponseBody(null, HttpStatusCode.Forbidden));

            Pkcs10CertificationRequest csr;
            try
            {
                csr = new Pkcs10CertificationRequest(Convert.FromBase64String(request.Body.csr));
                if (!csr.Verify())
                    csr = null;
            }
            catch (Exception)
            {
                csr = null;
            }
            if (csr == null)
                return new GetCertificateResponse(new GetCertificateResponseBody(null, HttpStatusCode.BadRequest));

            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, Random));
            generator.SetIssuerDN(_caName);
            generator.SetSubjectDN(csr.GetCertificationRequestInfo().Subject);
            generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(2));
            generator.SetPublicKey(csr.GetPublicKey());
            var issued = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", _ca.Private));
            return new GetCertificateResponse(new GetCertificateResponseBody(Convert.ToBase64String(issued.GetEncoded()), HttpStatusCode.OK));
        }

        public RegisterNewCertificateToActivIdResponse RegisterNewCertificateToActivId(RegisterNewCertificateToActivIdRequest request)
        {
            if (!Proves(request.Body.oldCertificate, request.Body.signature))
                return new RegisterNewCertificateToActivIdResponse(new RegisterNewCertificateToActivIdResponseBody(HttpStatusCode.Forbidden));
            lock (Registered)
                Registered.Add(request.Body.newCertificate);
            Console.WriteLine("Registered {0}", new X509Certificate2(request.Body.newCertificate).Subject);
            return new RegisterNewCertificateToActivIdResponse(new RegisterNewCertificateToActivIdResponseBody(HttpStatusCode.OK));
        }
    }

    static class Program
    {
        /// <summary>
        /// CertificateRenewalService.exe PORT: serves http://127.0.0.1:PORT/CertificateRenewal.asmx
        /// until its standard input closes or Enter is pressed.
        /// </summary>
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: CertificateRenewalService.exe PORT");
                return 2;
            }
            var address = new Uri(string.Format("http://127.0.0.1:{0}/CertificateRenewal.asmx", port));
            var host = new ServiceHost(new RenewalService(), address);
            host.AddServiceEndpoint(typeof(CertificateRenewalSoap), new BasicHttpBinding(), "");
            host.Open();
            Console.WriteLine("Listening on {0}", address);
            Console.ReadLine();
            host.Close();
            return 0;
        }
    }
}

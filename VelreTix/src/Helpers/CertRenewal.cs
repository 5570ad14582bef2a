using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Cryptware.NCryptoki;
using VelreTix.CertificateRenewalService;

namespace VelreTix.Helpers
{
    /// <summary>
    /// Calls the certificate renewal service at the App.config endpoint. Each call carries the old
    /// certificate's serial number signed with the old card key.
    /// </summary>
    static class CertRenewal
    {
        private const string EndpointName = "CertificateRenewalSoap";

        private static T Call<T>(Func<CertificateRenewalSoap, T> call)
        {
            // The endpoint is taken from App.config by name, and the channel built from its address
            // and binding settings.
            var client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            var endpoint = client.Endpoints.Cast<ChannelEndpointElement>().Single(e => e.Name == EndpointName);
            var factory = new ChannelFactory<CertificateRenewalSoap>(new BasicHttpBinding(endpoint.BindingConfiguration), new EndpointAddress(endpoint.Address));
            try
            {
                return call(factory.CreateChannel());
            }
            finally
            {
                factory.Abort();
            }
        }

        public static HttpStatusCode Authenticate(X509Certificate2 oldCert, byte[] signature)
        {
            return Call(service => service.Authenticate(new AuthenticateRequest(new AuthenticateRequestBody(oldCert.RawData, signature))).Body.AuthenticateResult);
        }

        /// <summary>
        /// The new certificate in base64. A refusal throws with the status name, which
        /// RenewCertificate.ManageError reads.
        /// </summary>
        public static string GetCertificate(X509Certificate2 oldCert, byte[] signature, string csr)
        {
            var response = Call(service => service.GetCertificate(new GetCertificateRequest(new GetCertificateRequestBody(oldCert.RawData, signature, csr))).Body);
            if (response.status != HttpStatusCode.OK)
                throw new Exception(response.status.ToString());
            return response.GetCertificateResult;
        }

        public static HttpStatusCode RegisterCertToActivId(byte[] newCertRaw, byte[] oldCertRaw, byte[] signature)
        {
            return Call(service => service.RegisterNewCertificateToActivId(new RegisterNewCertificateToActivIdRequest(
                new RegisterNewCertificateToActivIdRequestBody(newCertRaw, oldCertRaw, signature))).Body.RegisterNewCertificateToActivIdResult);
        }

        /// <summary>
        /// Names the certificate's copy in the current user's My store by its CN and expiry date.
        /// </summary>
        public static void SetFriendlyName(X509Certificate2 certificate)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                foreach (var stored in store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false))
                    stored.FriendlyName = NorsaVex.Pkcs11.Pkcs11.GetCn(stored.SubjectName) + " " + stored.NotAfter.ToShortDateString();
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Removes the keys made for a failed renewal from the card, and the certificate installed
        /// with them when deleteCertificate is set.
        /// </summary>
        public static void DeleteKeysIfError(CryptokiObject installedCert, Key[] keys, Session session, bool deleteCertificate)
        {
            if (deleteCertificate && installedCert != null)
                session.Objects.Destroy(installedCert);
            foreach (var key in keys.Where(k => k != null))
                session.Objects.Destroy(key);
        }
    }
}

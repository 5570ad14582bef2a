/*
 * Registers a card certificate with Windows while the private key stays on the card. A native
 * certificate context is built from the DER bytes, given key-provider info that names the
 * smart-card provider, and then added to the current user's personal store. Once created, the
 * context is freed whatever follows, and a failed native step throws a Win32Exception carrying the
 * last error.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace VelreTix.Helpers
{
    /// <summary>
    /// Puts a card certificate into the current user's My store, tied to its key in a smart-card
    /// key provider (crypt32, Windows).
    /// </summary>
    static class CertRegistration
    {
        private const uint EncodingType = 0x00000001 | 0x00010000; // X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
        private const uint CertKeyProvInfoPropId = 2;
        private const uint ProvRsaFull = 1;
        private const uint AtKeyExchange = 1;

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CertCreateCertificateContext(uint certEncodingType, byte[] certEncoded, int certEncodedLength);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertSetCertificateContextProperty(IntPtr certContext, uint propId, uint flags, ref CryptKeyProvInfo data);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertFreeCertificateContext(IntPtr certContext);

        public static void RegisterCertificate(X509Certificate2 certificate, string providerName)
        {
            IntPtr context = CertCreateCertificateContext(EncodingType, certificate.RawData, certificate.RawData.Length);
            if (context == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                // Sets the provider, provider type and key spec under which Windows will look for
                // the key; no key is touched here.
                var keyProvInfo = new CryptKeyProvInfo { pwszProvName = providerName, dwProvType = ProvRsaFull, dwKeySpec = AtKeyExchange };
                if (!CertSetCertificateContextProperty(context, CertKeyProvInfoPropId, 0, ref keyProvInfo))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    // The certificate is added from the native context rather than from the
                    // argument, so the key-provider property set above goes into the store with
                    // it.
                    store.Add(new X509Certificate2(context));
                }
                finally
                {
                    store.Close();
                }
            }
            finally
            {
                CertFreeCertificateContext(context);
            }
        }
    }
}

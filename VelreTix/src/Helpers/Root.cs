/*
 * Makes sure a root certificate is present and unexpired in the Root store of the current user or
 * of the machine. If it is not, the user is asked whether to install it into the current user's
 * store. Declining returns false. A failed install requests application shutdown with exit code
 * -2.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using NorsaVex.Pkcs11.Properties;

namespace VelreTix.Helpers
{
    class Root
    {
        public static bool CheckRootCertificate(X509Certificate2 rootCertificate)
        {
            // The current-user store is searched first, and || skips the machine store once it
            // matches.
            if ((FindCertificate(StoreLocation.CurrentUser, rootCertificate)) ||
                (FindCertificate(StoreLocation.LocalMachine, rootCertificate)))
                return true;
            else if (System.Windows.MessageBox.Show("Potrebno je instalirati Jallevan certifikat. Ako certifikata ne instalirate, aplikacija če se zaustaviti.", ResourcesCommon.Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                InstallRootCert(rootCertificate);
                return true;
            }
            return false;
        }

        private static void InstallRootCert(X509Certificate2 rootCertificate)
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open throw rather than create a missing store.
            store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
            try
            {
                store.Add(rootCertificate);
            }
            catch (CryptographicException ex)
            {
                // A cancellation by the user is not reported again, but shutdown follows in either
                // case.
                if (!ex.Message.Contains("The operation was canceled by the user."))
                    System.Windows.MessageBox.Show(ex.Message);
                Application.Current.Shutdown(-2);
            }
            finally
            {
                store.Close();
            }
        }
        private static bool FindCertificate(StoreLocation storeLocation, X509Certificate2 rootCertificate)
        {
            X509Store store = new X509Store(StoreName.Root, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                if (rootCertificate.Thumbprint != null)
                {
                    // Because validOnly is true, only certificates that pass chain validation are
                    // returned.
                    X509Certificate2Collection certCollection = store.Certificates.Find(X509FindType.FindByThumbprint, rootCertificate.Thumbprint, true);
                    if (certCollection.Count > 0)
                    {
                        bool valid = false;
                        foreach (X509Certificate2 cert in certCollection)
                        {
                            // One unexpired match is enough; expired copies with the same
                            // thumbprint do not cancel it.
                            if (cert.NotAfter > DateTime.Now)
                                valid = true;
                        }
                        return valid;
                    }
                }
            }
            finally
            {
                store.Close();
            }
            // Reached when the thumbprint is null or no certificate matches.
            return false;
        }
    }
}

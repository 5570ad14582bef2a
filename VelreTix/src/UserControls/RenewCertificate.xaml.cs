/*
 * Renews a smart-card certificate on a background thread and reports progress into a colored
 * rich-text log. The worker finds the current certificate in the user's store and on the card,
 * then signs its serial number with the card key. That signature authenticates every server call:
 * authentication, fetching a certificate for a new on-card CSR, and registering the result. The
 * new certificate is written to the card, and the old certificate and keys are removed. Any
 * failure goes to ManageError, which logs a message and deletes the keys created for the attempt;
 * the finally block restores the window and logs out.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Cryptware.NCryptoki;
using NorsaVex.Pkcs11;
using Org.BouncyCastle.Asn1;
using VelreTix;
using VelreTix.CertificateRenewalService;
using VelreTix.Helpers;
using Key = Cryptware.NCryptoki.Key;

namespace VelreTix.UserControls
{
    public partial class RenewCertificate : UserControl
    {
        #region Properties
        /// <summary>
        /// The certificate being renewed; set it before StartIssue, because the worker thread and
        /// DeleteOldCertificate read it.
        /// </summary>
        public X509Certificate2 OldCertificate { get; set; }
        
        #endregion
        
        #region Fields
        private const int CkrDeviceRemoved = 0x32;
        /// <summary>
        /// Default gray used for ordinary log lines; errors and success use their own brushes.
        /// </summary>
        private readonly SolidColorBrush _defBrush = new SolidColorBrush(new Color { A = 255, R = 104, G = 102, B = 108 });
        #endregion

        #region Constructor
        public RenewCertificate()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Call this on the UI thread, because it clears the log document directly before handing
        /// the rest of the work to a new thread.
        /// </summary>
        public void StartIssue()
        {
            LogTextBlock.Document.Blocks.Clear();
            new Thread(IssueCertificateThread).Start();
        }
        #endregion

        #region Private Methods

        private void AddToLog(string message)
        {
            AddToLog(message, _defBrush);
        }

        /// <summary>
        /// Uses BeginInvoke, so the worker thread can log without waiting; each message is appended
        /// at the end of the document with its own foreground color, and the log then scrolls to
        /// the bottom.
        /// </summary>
        private void AddToLog(string message, SolidColorBrush brush)
        {
            if (brush == null)
                throw new ArgumentNullException("brush");

            Dispatcher.BeginInvoke(new Action(() =>
            {
                var tr = new TextRange(LogTextBlock.Document.ContentEnd, LogTextBlock.Document.ContentEnd)
                {
                    Text = message + Environment.NewLine
                };
                tr.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
                LogScrollViewer.ScrollToBottom();
            }));
        }

        private void IssueCertificateThread()
        {
            Dispatcher.Invoke(new Action(() => MainWindow.Instance.Cursor = Cursors.Wait));
            Dispatcher.Invoke(new Action(() => MainWindow.Instance.Disable()));

            // The session is shared through SessionSingleton and ended by Logout in the finally
            // block, even on the early return after a failed authentication.
            var session = SessionSingleton.GetSession();
            CryptokiObject installedCert = null;
            // Stays null until GenerateCsr creates keys; ManageError relies on that to delete keys
            // only when this attempt produced some.
            Key[] keys = null;
            try
            {
                AddToLog(Properties.Resources.RenewCertLog_WaitLongProcess);
                AddToLog("");

                // Replaces the caller's certificate with the copy in the CurrentUser My store,
                // registering it there first if it is missing.
                var oldCert = GetRenewingCertificateFromStore(OldCertificate);
                
                var subject = oldCert.Subject;
                // Rewrites the state attribute short name "S" to "ST" before the subject goes into
                // the CSR, e.g. "CN = A, S = B" becomes "CN = A, ST = B".
                subject = subject.Replace("S = ", "ST = ").Replace("S=", "ST=");
                AddToLog(string.Format(Properties.Resources.RenewCertLog_PreparingRequest, subject));

                // prepared data for authentication
                System.Collections.Generic.Dictionary<string, PrivateKey> dictionary;
                var certificates = Pkcs11.ScanCertificates(session, out dictionary).ToArray();
                // Matches by SHA-1 of the card's certificate bytes, formatted like
                // X509Certificate2.Thumbprint: the dashed hex "0A-1F" becomes "0A1F" and is
                // upper-cased.
                var certFromcard = certificates.FirstOrDefault(x => BitConverter.ToString(SHA1.Create().ComputeHash(x.CertificateValue)).Replace("-", "").ToUpper() == oldCert.Thumbprint);
                
                if (certFromcard == null)
                    throw new Exception("Greška, certifikat nije pronađen na kartici");
                
                // The key dictionary from ScanCertificates is keyed by the dashed hex of the
                // object ID, so the certificate ID is formatted the same way to find its private
                // key.
                var item = dictionary.FirstOrDefault(x => x.Key == BitConverter.ToString(certFromcard.ID));

                // authentication
                session.SignInit(Mechanism.SHA1_RSA_PKCS, item.Value);
                // The signature over the ASCII serial number, made with the old private key,
                // proves possession of the card; it is passed again to GetCertificate and
                // RegisterCertToActivId.
                var signature = session.Sign(Encoding.ASCII.GetBytes(oldCert.SerialNumber));

                var status = CertRenewal.Authenticate(oldCert, signature);
                if (status != HttpStatusCode.OK)
                {
                    if (status == HttpStatusCode.Forbidden)
                        AddToLog(Properties.Resources.RenewCertLog_ErrorOccurred_CallSupport, Brushes.DarkRed);
                    else
                        AddToLog(Properties.Resources.RenewCertLog_ServerError, Brushes.DarkRed);
                    return;                                      
                }
                 
                // generate new csr
                string label = Guid.NewGuid().ToString();
                var keySize = MainWindow.KeySize;
                var csrByte = CertificateIssue.GenerateCsr(session, subject, label, out keys, keySize);
                string csr = Convert.ToBase64String(csrByte);

                AddToLog(Properties.Resources.RenewCertLog_RequestingFromServer);

                var cert64 = CertRenewal.GetCertificate(oldCert, signature, csr);
                if (cert64 == null)
                    throw new Exception(Properties.Resources.RenewCertLog_ErrorOccurred_CallSupport);

                var newCert = new X509Certificate2(Convert.FromBase64String(cert64));
                AddToLog(Properties.Resources.RenewCertLog_SavingTheCertificate);

                // Set when installing fails with the device-removed code; that error is logged but
                // not treated as fatal, and the certificate list is then reloaded rather than
                // built from the object that was not returned.
                bool existingData = false;
                try
                {
                    installedCert = CertificateIssue.InstallCertificate(session, newCert, newCert.Subject, label);
                }
                catch (CryptokiException ex)
                {
                    if (ex.ErrorCode != CkrDeviceRemoved)
                        throw;
                    Tools.AddToErrorLog(ex);
                    existingData = true;
                }

                // A null result is only accepted when the device-removed case above occurred.
                if (installedCert == null && !existingData)
                    throw new Exception(Properties.Resources.RenewCertLog_ErrorOccurred_CallSupport);

                // register new certificate to ActivId services
                var result = CertRenewal.RegisterCertToActivId(newCert.RawData, oldCert.RawData, signature);
                if (result != HttpStatusCode.OK)
                {
                    throw new Exception(Properties.Resources.RenewCertLog_ErrorOccurred_CallSupport);
                }

                // The old certificate and keys are deleted only after the new certificate is
                // installed and registered, so an earlier failure leaves the old credentials
                // usable.
                if (DeleteOldCertificate(session))
                    MainWindow.Instance.RemoveCert(oldCert.Thumbprint);

                AddToLog("");
                AddToLog(Properties.Resources.RenewCertLog_Successful, Brushes.MediumSeaGreen);
                if (existingData)
                {
                    MainWindow.Instance.RefreshCertificates();
                }
                else
                {
                    // The installed object is added to the main window's list, and its value is
                    // rebuilt as an X509Certificate2 so a friendly name can be set.
                    MainWindow.Instance.AddCert((Cryptware.NCryptoki.X509Certificate)installedCert);
                    var installedX509 = installedCert as Cryptware.NCryptoki.X509Certificate;
                    CertRenewal.SetFriendlyName(new X509Certificate2(installedX509.CertificateValue));
                }
          
                Dispatcher.Invoke(new Action(() => InfoButton.Visibility = Visibility.Visible));
            }
            catch (CryptokiException ex)
            {
                // Both catch blocks hand off to ManageError, passing whatever has been created so
                // far for cleanup.
                ManageError(installedCert, keys, session, ex);
            }
            catch (Exception ex)
            {
                ManageError(installedCert, keys, session, ex);
            }
            finally
            {
                // Cleanup runs on every path: wait cursor off, window enabled, card session logged
                // out, info button shown.
                Dispatcher.Invoke(new Action(() => MainWindow.Instance.Cursor = Cursors.Arrow));
                Dispatcher.Invoke(new Action(() => MainWindow.Instance.Enable()));
                SessionSingleton.Logout();
                Dispatcher.Invoke(new Action(() => InfoButton.Visibility = Visibility.Visible));
            }
        }

        /// <summary>
        /// Turns the exception into a user message: texts equal to the Forbidden or
        /// InternalServerError status names map to fixed resources, connection-failure texts map to
        /// NoConnection, and anything else goes through TranslateException.
        /// </summary>
        private void ManageError(CryptokiObject installedCert, Key[] keys, Session session, Exception ex)
        {
            Tools.AddToErrorLog(ex);

            AddToLog("");
            SystemSounds.Exclamation.Play();
            string message;
            if (ex.Message.Equals(HttpStatusCode.Forbidden.ToString()))
                message = Properties.Resources.RenewCertLog_ErrorOccurred_CallSupport;
            else if (ex.Message.Equals(HttpStatusCode.InternalServerError.ToString()))
                message = Properties.Resources.RenewCertLog_ServerError;
            else if (ex.Message.Contains("no endpoint listening"))
                message = Properties.Resources.NoConnection;
            else if (ex.Message.Contains("remote name could not be resolved"))
                message = Properties.Resources.NoConnection;
            else
                message = Tools.TranslateException(ex);

            AddToLog(message, Brushes.DarkRed);

            // Key cleanup errors are only written to the error log, so the message already shown
            // remains the one the user sees.
            try
            {
                if (keys != null)
                {
                    AddToLog(Properties.Resources.RenewCertLog_DeletingUnusedKeys);
                    CertRenewal.DeleteKeysIfError(installedCert, keys, session, true);
                }
            }
            catch (Exception ex2)
            {
                Tools.AddToErrorLog(ex2);
            }
        }

        /// <summary>
        /// A null input, or one without a thumbprint, is returned unchanged. Otherwise exactly one
        /// store match is required, after one registration attempt when none is found; zero or
        /// several matches throw RenewCertLog_CertNotFound.
        /// </summary>
        private static X509Certificate2 GetRenewingCertificateFromStore(X509Certificate2 oldCertificate)
        {
            if (oldCertificate != null)
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    if (oldCertificate.Thumbprint != null)
                    {
                        var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, oldCertificate.Thumbprint, false);
                        if (certificates.Count == 0)
                        {
                            CertRegistration.RegisterCertificate(oldCertificate, "Microsoft Base Smart Card Crypto Provider");
                            certificates = store.Certificates.Find(X509FindType.FindByThumbprint, oldCertificate.Thumbprint, false);
                            if (certificates.Count == 0)
                                throw new Exception(Properties.Resources.RenewCertLog_CertNotFound);
                        }
                        if (certificates.Count == 1)
                            oldCertificate = certificates[0];
                        else
                            throw new Exception(Properties.Resources.RenewCertLog_CertNotFound);
                    }
                }
                finally
                {
                    // The store is opened read-only and closed even when the lookup throws.
                    store.Close();
                }
            }

            return oldCertificate;
        }

        /// <summary>
        /// Returns false only when there is no old certificate. True tells the caller to drop its
        /// thumbprint from the main window, after the card objects and the store entry are removed.
        /// </summary>
        private bool DeleteOldCertificate(Session session)
        {
            if (OldCertificate == null)
                return false;

            AddToLog("");
            AddToLog(Properties.Resources.IssueCertificateLog_DeleteOldCertificate);

            Pkcs11.DeleteCertificateAndKeys(session, OldCertificate);

            RemoveCertificateFromStore();
            return true;
        }

        /// <summary>
        /// Removes the store entry only when exactly one certificate matches the thumbprint. Any
        /// failure is logged and swallowed, so a store problem does not turn a completed renewal
        /// into an error.
        /// </summary>
        private void RemoveCertificateFromStore()
        {
            try
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    if (OldCertificate != null)
                    {
                        var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, OldCertificate.Thumbprint, false);
                        if (certificates.Count == 1)
                            store.Remove(OldCertificate);
                    }
                }
                finally
                {
                    store.Close();
                }
            }
            catch (Exception ex)
            {
                Tools.AddToErrorLog(ex);
            }
        }
        #endregion

        private void InfoButton_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ShowInfo();
        }
    }
}

/*
 * Hosts the whole user interface in one window whose content grid shows one screen at a time. The
 * constructor wires the library's slot events to the reader list while keeping the UI thread free.
 * Picking a reader stores the slot and key size in static properties, opens the shared session and
 * asks for the PIN before the certificates are scanned. Certificate changes from worker threads
 * come back through the Dispatcher, and closing the window stops the slot events before closing
 * the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using Cryptware.NCryptoki;
using NorsaVex.Pkcs11;
using VelreTix.Helpers;
using VelreTix.UserControls;
using VelreTix.Windows;
using Pkcs11 = NorsaVex.Pkcs11.Pkcs11;
using X509Certificate = Cryptware.NCryptoki.X509Certificate;

namespace VelreTix
{
    /// <summary>
    /// The one window: the device chooser, the card's certificates, the renewal log and the PIN
    /// unblock screen, one shown at a time.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Bound to CertificateList, so its changes must run on the UI thread; the entry points
        /// used from worker threads go through the Dispatcher.
        /// </summary>
        private readonly Certs _certs = new Certs();

        /// <summary>
        /// Static shared state: the window and the chosen token can be read from anywhere.
        /// CurrentSlot is null while no device is chosen, which ChooseIfOne tests.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        public static Slot CurrentSlot { get; set; }
        public static int KeySize { get; set; }
        public static string UnsupportedMessage { get; set; }

        public MainWindow()
        {
            Instance = this;
            InitializeComponent();
            CertificateList.ItemsSource = _certs;

            // The reader list is created before the drivers load, so every token reaches it once,
            // through SlotAdded. SlotEvents holds its lock while raising, so the handlers only queue
            // work for the UI thread.
            Pkcs11.InitCryptokiFiles();
            SlotEvents.SlotAdded += (slot, cryptoki) => Dispatcher.BeginInvoke(new Action(() =>
            {
                ReaderList.AddSlot(slot, cryptoki);
                AddSlot(slot, cryptoki);
            }));
            SlotEvents.SlotRemoved += slot => Dispatcher.BeginInvoke(new Action(() => RemoveSlot(slot)));
            SlotEvents.SlotListRefresh += cryptoki =>
            {
                if (cryptoki.Manufacturer == Manufacturer.Bit4Id)
                    Dispatcher.BeginInvoke(new Action(() => ReaderList.RefreshBit4id(cryptoki)));
                else
                    new Thread(() => ReaderList.RefreshTokens(cryptoki)).Start();
            };
            SlotEvents.OnInitSearchAndAddSlots();
            SlotEvents.Start();
        }

        private void Show(UIElement screen)
        {
            // Every child of ContentGrid except the given screen is collapsed, so exactly one
            // screen is visible when the argument is one of those children.
            foreach (UIElement child in ContentGrid.Children)
                child.Visibility = child == screen ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ReaderList_OnReaderSelected(object sender, ReaderSelectedEventArgs e)
        {
            try
            {
                // The slot and key size are stored before the session opens and before the PIN
                // dialog runs.
                CurrentSlot = e.Slot;
                KeySize = e.KeySize;
                SessionSingleton.Open();
                // A confirmed login rescans the card. A cancelled one returns to the device
                // chooser, unless the unblock-PIN screen has been made visible in the meantime.
                if (new Login { Owner = this }.ShowDialog() == true)
                    Info(true);
                else if (UnblockPin.Visibility != Visibility.Visible)
                    ShowChooseDevice();
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        public void ShowChooseDevice()
        {
            // Closing the session and clearing CurrentSlot lets ChooseIfOne pick a token again.
            SessionSingleton.Close();
            CurrentSlot = null;
            _certs.Refresh(new Cert[0]);
            Show(ReaderList);
        }

        public void ChooseIfOne()
        {
            if (CurrentSlot == null)
                ReaderList.CheckIfOne(this);
        }

        public void Disable()
        {
            ContentGrid.IsEnabled = false;
        }

        public void Enable()
        {
            ContentGrid.IsEnabled = true;
        }

        public void AddCert(X509Certificate certificate)
        {
            var cert = ToCert(certificate);
            // The Cert is built on the calling thread; Dispatcher.Invoke then waits for the UI
            // thread, so the certificate is in the list when this method returns.
            Dispatcher.Invoke(new Action(() => _certs.AddCert(cert)));
        }

        public void RemoveCert(string thumbprint)
        {
            Dispatcher.Invoke(new Action(() => _certs.RemoveCert(thumbprint)));
        }

        public void RefreshCertificates()
        {
            Dictionary<string, PrivateKey> privateKeys;
            // The card is scanned on the calling thread; only the list replacement runs on the UI
            // thread.
            var certificates = Pkcs11.ScanCertificates(SessionSingleton.GetSession(), out privateKeys).Select(ToCert).ToList();
            Dispatcher.Invoke(new Action(() => _certs.Refresh(certificates)));
        }

        private static Cert ToCert(X509Certificate certificate)
        {
            var x509 = new X509Certificate2(certificate.CertificateValue);
            // The list text is the subject CN followed, in parentheses, by the expiry in the
            // current culture's short date format.
            return new Cert
            {
                Text = Pkcs11.GetCn(x509.SubjectName) + " (" + x509.NotAfter.ToShortDateString() + ")",
                X509Certificate2 = x509,
                X509Certificate = certificate
            };
        }

        public void ShowInfo()
        {
            Info(false);
        }

        /// <summary>
        /// Back to the certificate screen; refresh rescans the card first.
        /// </summary>
        public void Info(bool refresh)
        {
            if (refresh)
                RefreshCertificates();
            Show(InfoPanel);
        }

        public void ShowUnblockPinScreen()
        {
            UnblockPin.Clear();
            Show(UnblockPin);
        }

        /// <summary>
        /// A token the reader list has just added: chosen by itself when it is the only one.
        /// </summary>
        public void AddSlot(Slot slot, CryptokiFile cryptoki)
        {
            ChooseIfOne();
        }

        public void RemoveSlot(Slot slot)
        {
            ReaderList.RemoveSlot(slot);
            // Tokens are matched by SlotID, so removing the chosen token closes its session and
            // returns to the chooser.
            if (CurrentSlot != null && CurrentSlot.SlotID == slot.SlotID)
                ShowChooseDevice();
        }

        private void Renew_OnClick(object sender, RoutedEventArgs e)
        {
            // The renewal signs with the card key, so a session logged out by an earlier run asks
            // for the PIN again.
            if (!SessionSingleton.GetSession().IsLoggedIn && new Login { Owner = this }.ShowDialog() != true)
                return;
            // Each Renew button's Tag holds its Cert, whose X509Certificate2 becomes the
            // certificate to renew.
            RenewCertificate.OldCertificate = ((Cert)((FrameworkElement)sender).Tag).X509Certificate2;
            Show(RenewCertificate);
            RenewCertificate.StartIssue();
        }

        private void ChooseDevice_OnClick(object sender, RoutedEventArgs e)
        {
            ShowChooseDevice();
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            SlotEvents.Abort();
            SessionSingleton.Close();
        }
    }
}

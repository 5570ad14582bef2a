/*
 * Lets the user reset a locked PIN on a token. The SO PIN and the new PIN, entered twice, are read
 * from either masked password boxes or plain text boxes, depending on the show checkbox. The click
 * handler strips and length-checks the SO PIN and validates the two new PINs. It then logs in as
 * SO through the shared session singleton and calls InitPIN with the new PIN. The checkbox
 * handlers copy values between the paired boxes so the visible view holds the current input, Clear
 * resets both views, and every attempt ends with a logout of the shared session.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorsaVex.Pkcs11;
using VelreTix.Helpers;
using VelreTix.Properties;
using NorsaVex.Pkcs11.Properties;
using System.Globalization;

namespace VelreTix.UserControls
{
    /// <summary>
    /// Interaction logic for UnblockPin.xaml
    /// </summary>
    public partial class UnblockPin
    {
        public UnblockPin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies each password into its text box before swapping visibility, so unmasking keeps
        /// what was already typed.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SoPinTextBox.Text = SoPinPasswordBox.Password;
            Pin1TextBox.Text = Pin1PasswordBox.Password;
            Pin2TextBox.Text = Pin2PasswordBox.Password;
            SoPinPasswordBox.Visibility = Visibility.Collapsed;
            Pin1PasswordBox.Visibility = Visibility.Collapsed;
            Pin2PasswordBox.Visibility = Visibility.Collapsed;
            SoPinTextBox.Visibility = Visibility.Visible;
            Pin1TextBox.Visibility = Visibility.Visible;
            Pin2TextBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Mirror of the checked handler: text goes back into the password boxes before they are
        /// shown again.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SoPinPasswordBox.Password = SoPinTextBox.Text;
            Pin1PasswordBox.Password = Pin1TextBox.Text;
            Pin2PasswordBox.Password = Pin2TextBox.Text;
            SoPinPasswordBox.Visibility = Visibility.Visible;
            Pin1PasswordBox.Visibility = Visibility.Visible;
            Pin2PasswordBox.Visibility = Visibility.Visible;
            SoPinTextBox.Visibility = Visibility.Collapsed;
            Pin1TextBox.Visibility = Visibility.Collapsed;
            Pin2TextBox.Visibility = Visibility.Collapsed;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string pin1;
                string pin2;
                string soPinString;
                // Reads from whichever set of boxes is visible, since the hidden set only holds
                // what was copied at the last toggle.
                if (ShowCheckBox.IsChecked == true)
                {
                    pin1 = Pin1TextBox.Text;
                    pin2 = Pin2TextBox.Text;
                    soPinString = SoPinTextBox.Text;
                }
                else
                {
                    pin1 = Pin1PasswordBox.Password;
                    pin2 = Pin2PasswordBox.Password;
                    soPinString = SoPinPasswordBox.Password;
                }
                // Dashes and spaces are dropped before the length check, so "1234-5678" and "1234
                // 5678" both become the eight characters "12345678".
                soPinString = soPinString.Replace("-", "");
                soPinString = soPinString.Replace(" ", "");
                if (soPinString.Length != 8)
                {
                    MessageBox.Show(Window.GetWindow(MainWindow.Instance), String.Format(Properties.Resources.WrongPukLength, 8), ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                try
                {
                    // Only this check sees pin2; just pin1 goes on to InitPIN. On failure only the
                    // new-PIN fields are cleared, so the SO PIN entry is kept.
                    Tools.CheckPins(pin1, pin2);
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleError(ex);
                    Pin1PasswordBox.Password = "";
                    Pin2PasswordBox.Password = "";
                    Pin1TextBox.Text = "";
                    Pin2TextBox.Text = "";
                    return;
                }

                try
                {
                    Cursor = Cursors.Wait;
                    UnblockPin_Gemalto(soPinString, pin1);
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleError(ex);
                    // A failed unblock resets every field and unchecks the show box through Clear.
                    Clear();
                    return;
                }

                MainWindow.Instance.Info(false);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
            finally
            {
                // Runs on every path, including the early returns, so the shared session is logged
                // out after each attempt.
                SessionSingleton.Logout();
            }
        }

        private void UnblockPin_Gemalto(string soPinString, string pin1)
        {
            byte[] soPin = new byte[soPinString.Length];
            try
            {
                // Convert.ToByte parses each character as a decimal string, so '7' becomes byte 7,
                // not its character code, and "12345678" gives {1,2,3,4,5,6,7,8}. A non-digit
                // throws FormatException, which reaches the caller's catch.
                for (int i = 0; i < soPinString.Length; i++)
                    soPin[i] = Convert.ToByte((soPinString[i]).ToString(CultureInfo.InvariantCulture));

                Pkcs11.CheckResult(SessionSingleton.GetSession().Login(NorsaVex.Pkcs11.UserType.CKU_SO, soPin), true);
                try
                {
                    Pkcs11.CheckResult(SessionSingleton.GetSession().InitPIN(pin1));
                    MessageBox.Show(Properties.Resources.UnblockPin_PinUnblocked, Properties.Resources.UnlockPin, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                finally
                {
                    // Logs out of the SO session whether or not InitPIN succeeded; a failed Login
                    // skips this and is left to the caller's own logout.
                    SessionSingleton.Logout();
                }
            }
            finally
            {
                // Restores the cursor the caller set to Wait, on success or exception.
                Cursor = Cursors.Arrow;
            }
        }
       
        private void Pin1PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        internal void Clear()
        {
            SoPinPasswordBox.Password = "";
            SoPinPasswordBox.Visibility = Visibility.Visible;
            SoPinTextBox.Text = "";
            SoPinTextBox.Visibility = Visibility.Collapsed;

            Pin1PasswordBox.Password = "";
            Pin1PasswordBox.Visibility = Visibility.Visible;
            Pin1TextBox.Text = "";
            Pin1TextBox.Visibility = Visibility.Collapsed;

            Pin2PasswordBox.Password = "";
            Pin2PasswordBox.Visibility = Visibility.Visible;
            Pin2TextBox.Text = "";
            Pin2TextBox.Visibility = Visibility.Collapsed;

            ShowCheckBox.IsChecked = false;
            SoPinPasswordBox.Focus();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is queued on the dispatcher at Render priority instead of being set at once;
            // this handler runs both when the control is shown and when it is hidden.
            this.Dispatcher.BeginInvoke(new Action(() => { Keyboard.Focus(SoPinPasswordBox); }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}

/*
 * Collects a PIN in a WPF dialog, lets the user switch between a masked and a plain-text box, and
 * logs the PIN into the shared PKCS#11 session as the normal user. The two boxes are kept in step
 * by copying the value on each toggle, and the checkbox decides which box is read on confirm. A
 * locked PIN sends the user to the main window's unblock screen instead of returning success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VelreTix.Helpers;
using NorsaVex.Pkcs11;

namespace VelreTix.Windows
{
   
    public partial class Login : Window
    {
        public Login()
        {
            InitializeComponent();
            Pin1PasswordBox.Focus();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The PIN is copied before the boxes swap visibility so it is not lost, and the
            // unchecked handler copies it back the other way.
            Pin1TextBox.Text = Pin1PasswordBox.Password;
            Pin1PasswordBox.Visibility = Visibility.Hidden;
            Pin1TextBox.Visibility = Visibility.Visible; 
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Pin1PasswordBox.Password = Pin1TextBox.Text;
            Pin1PasswordBox.Visibility = Visibility.Visible;
            Pin1TextBox.Visibility = Visibility.Hidden;
        }

        private void ButtonConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox state, not the boxes' visibility, picks the source box. An empty PIN
            // returns early and leaves the dialog open.
            string pin = (ShowCheckBox.IsChecked == true) ? Pin1TextBox.Text : Pin1PasswordBox.Password;
            if (string.IsNullOrEmpty(pin)) return;

            try
            {
                try
                {
                    int rv = SessionSingleton.GetSession().Login(UserType.User, pin);
                    // A locked PIN closes the dialog without setting DialogResult, so a ShowDialog
                    // caller sees no success.
                    if (rv == (int)Result.PinLocked)
                    {
                        ErrorHandler.HandleError(new Exception(Tools.TranslateExceptionMessage(rv, false)), true);

                        MainWindow.Instance.ShowUnblockPinScreen();
                        this.Close();
                        return;
                    }

                    Pkcs11.CheckResult(rv, false);
                    // This is reached only if the result check did not throw. The DialogResult set
                    // here is what a ShowDialog caller reads as success.
                    this.DialogResult = true;
                    this.Close();
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleError(ex, true);
                    // A rejected PIN is cleared from both boxes so the user retypes it.
                    Pin1PasswordBox.Password = "";
                    Pin1TextBox.Text = "";
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, true);
            }
        }

        internal void Clear()
        {
            Pin1PasswordBox.Password = "";
            Pin1PasswordBox.Visibility = Visibility.Visible;
            Pin1TextBox.Text = "";
            Pin1TextBox.Visibility = Visibility.Hidden;
            ShowCheckBox.IsChecked = false;
            Pin1PasswordBox.Focus();
        }
        
        internal void SetFocus()
        {
            if (Pin1PasswordBox.Visibility == Visibility.Visible)
                Pin1PasswordBox.Focus();
            else
                Pin1TextBox.Focus();
        }

        private void Pin1PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The focus call is queued at Render priority, so it runs after the current focus
            // event has finished.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Input.Keyboard.Focus(Pin1PasswordBox);
            }),System.Windows.Threading.DispatcherPriority.Render);
		}

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Input.Keyboard.Focus(Pin1PasswordBox);
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Logs an exception, then picks the message shown to the user by the numeric suffix that ends the
 * exception text. Three suffix groups show fixed resource messages and send the main window back
 * to device selection. Any other error shows its own text, unless showMessageBox is false. When
 * MainWindow.Instance exists, the box is queued through its Dispatcher so that it runs on the UI
 * thread and is owned by the main window; otherwise it is shown directly.
 */
using System;
using System.Windows;
using NorsaVex.Pkcs11;
using NorsaVex.Pkcs11.Properties;
using VelreTix.Properties;

namespace VelreTix.Helpers
{
    class ErrorHandler
    {
        public static void HandleError(Exception ex, bool showMessageBox = true, int pkcsError = -1)
        {
            // Logging comes before any branch, so the error is recorded even when no box is shown.
            Tools.AddToErrorLog(ex);
            
            // The leading space is part of each suffix, so an ending such as " 13" does not match
            // " 3". These three branches ignore showMessageBox and always show a box.
            if (ex.Message.EndsWith(" 3") || ex.Message.EndsWith(" 179"))
            {
                if (MainWindow.Instance == null)
                    MessageBox.Show(ResourcesCommon.CKR_DEVICE_REMOVED, ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                {
                    MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(MainWindow.Instance, ResourcesCommon.CKR_DEVICE_REMOVED, ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        // BeginInvoke returns at once. Later, on the UI thread, the modal box
                        // blocks, and device selection opens only after the user closes it.
                        MainWindow.Instance.ShowChooseDevice();
                    }));
                }
            }
            else if (ex.Message.EndsWith(" 48"))
            {
                // As above, with no main window yet the box is shown directly.
                if (MainWindow.Instance == null)
                    MessageBox.Show(Resources.GeneralErrorWorkingWithCard, ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                {
                    MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(MainWindow.Instance, Resources.GeneralErrorWorkingWithCard, ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        MainWindow.Instance.ShowChooseDevice();
                    }));
                }
            }
            else if (ex.Message.EndsWith(" 224"))
            {
                if (MainWindow.Instance == null)
                    MessageBox.Show(Resources.TokenNotPresent, ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                {
                    MainWindow.Instance.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(MainWindow.Instance, Resources.TokenNotPresent, ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        MainWindow.Instance.ShowChooseDevice();
                    }));
                }
            }
            else
            {
                if (!showMessageBox)
                    return;
                string exMessage = ex.Message;
                
                // Only a whole message equal to this text, in any letter case, is replaced with
                // the localized general-error string.
                if (ex.Message.ToLower() == "general error")
                    exMessage = ResourcesCommon.CKR_GENERAL_ERROR;

                if (MainWindow.Instance != null)
                    MainWindow.Instance.Dispatcher.BeginInvoke(
                        new Action(() => MessageBox.Show(MainWindow.Instance, exMessage, ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Hand)));
                else
                    MessageBox.Show(exMessage, ResourcesCommon.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}

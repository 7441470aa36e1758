/*
 * Routes message boxes to a WPF dialog once RegisterMessageBoxGUI has set the DialogMsg.showMsg
 * delegate, and also opens the license expiry, cloud login and progress windows. Each message box
 * gets a new owner window that stays out of the taskbar and is attached through
 * WindowsHelper.SetWordOwner.
 */
using Avalon.Windows.Dialogs;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Interop;
using Xceed.Wpf.Toolkit;

namespace TorlaRio.Core.UI.Dialogs
{
    public static class DialogManager
    {
        public class CredentialInfo
        {
            public string UserName { get; set; }
            public string Password { get; set; }
        }

        #region MessageBox

        public static void RegisterMessageBoxGUI()
        {
            TorlaRio.Core.I18n.DialogMsg.showMsg = ShowMessageBox;
        }

        private static DialogMsg.DialogResult ShowMessageBox(string text, string caption, DialogMsg.ButtonType b, DialogMsg.IconType i)
        {
            // The icon is matched by name, so every IconType member needs a MessageBoxImage member
            // with the same name, or Enum.Parse throws.
            var icon = (MessageBoxImage)Enum.Parse(typeof(MessageBoxImage), i.ToString());
            var w = new Window();
            w.ShowInTaskbar = false;
            WindowsHelper.SetWordOwner(w);
            return WPFMessageBox.Show(w, text, caption, b, icon);
        }

        #endregion MessageBox

        public static void ShowExpiryMessage(int daysLeft, string serial, bool trial = false, bool needToConnectToServer = false)
        {
            var win = new LicenseExpiry(daysLeft, serial, trial, needToConnectToServer);
            win.ShowDialog();
        }

        public static void ShowLoginWindow(ICloudLicenseHandler handler)
        {
            var win = new CloudLoginWindow { LicenseHandler = handler };
            UIMgr.InitAndShowDialog(win, false);
        }

        public static void ShowProgress(IThreadHelper work, ITranslatable message, params string[] args)
        {
            var prog = new Progress(work, string.Format(message.Text, args));
            // Run is called before ShowDialog because the modal dialog blocks this thread until it
            // closes.
            work.Run();
            prog.ShowDialog();
        }
    }
}

// Stand-in for Avalon.Windows (the folder browser dialog) and its Win32 helper, which can't be had here.
using System;
using System.Runtime.InteropServices;

namespace Avalon.Windows.Dialogs
{
    /// <summary>
    /// Picks a folder with the Windows Forms folder browser.
    /// </summary>
    public class FolderBrowserDialog
    {
        public bool BrowseShares { get; set; }
        public bool BrowseFiles { get; set; }
        public string Title { get; set; }
        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Title, SelectedPath = SelectedPath ?? string.Empty })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}

namespace Avalon.Internal.Win32
{
    public static class NativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(HandleRef hWnd);
    }
}

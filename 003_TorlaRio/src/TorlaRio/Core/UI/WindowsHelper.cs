/*
 * Makes a WPF window owned by the current process's main window through its Win32 handle.
 */
using System.Diagnostics;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Interop;

namespace TorlaRio.Core.UI
{
    public static class WindowsHelper
    {
        public static void SetWordOwner(this Window window)
        {
            WindowInteropHelper helper = new WindowInteropHelper(window);
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}

/*
 * Searches the window tree below a parent, depth first, for the first window with the given class
 * and title, returning IntPtr.Zero when none matches.
 */
using System;
using FSPro.Word;

namespace TorlaRio.FSPro.Word.Helpers
{
    public class WindowsHelper
    {
        public static IntPtr FindChildWindow(IntPtr hwndParent, string lpszClass, string lpszTitle)
        {
            return FindChildWindow(hwndParent, IntPtr.Zero, lpszClass, lpszTitle);
        }

        public static IntPtr FindChildWindow(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszTitle)
        {
            IntPtr hwndChild = NativeMethods.FindWindowEx(hwndParent, IntPtr.Zero, lpszClass, lpszTitle);
            if (hwndChild == IntPtr.Zero)
            {
                // With null class and title, FindWindowEx enumerates direct children in order;
                // passing the previous child as the second argument moves to the next sibling, and
                // each child's subtree is searched recursively.
                IntPtr parent = NativeMethods.FindWindowEx(hwndParent, IntPtr.Zero, null, null);
                while (parent != IntPtr.Zero && hwndChild == IntPtr.Zero)
                {
                    hwndChild = FindChildWindow(parent, IntPtr.Zero, lpszClass, lpszTitle);
                    if (hwndChild == IntPtr.Zero)
                    {
                        parent = NativeMethods.FindWindowEx(hwndParent, parent, null, null);
                    }
                }
            }
            return hwndChild;
        }
    }
}

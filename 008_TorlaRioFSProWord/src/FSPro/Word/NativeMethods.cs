/*
 * Declares P/Invoke entry points into oleacc.dll and user32.dll; MSAAHelper combines
 * AccessibleObjectFromWindow, AccessibleChildren, GetRoleText and GetStateText to walk an
 * IAccessible tree starting from a window handle.
 */
using System;
using System.Text;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Office.Core;

namespace FSPro.Word
{
    public class NativeMethods
    {
        #region MSAA API
        /// <summary>
        /// Copies up to cChildren children, starting at iChildStart, into rgvarChildren;
        /// SizeParamIndex 4 points at pcObtained, so the marshaler copies back as many entries as
        /// were actually fetched.
        /// </summary>
        [DllImport("oleacc.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [ResourceExposure(ResourceScope.None)]
        public static extern Int32 AccessibleChildren(IAccessible paccContainer, int iChildStart, int cChildren,
          [Out(), MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] object[] rgvarChildren,
          ref int pcObtained);

        [DllImport("oleacc.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [ResourceExposure(ResourceScope.None)]
        public static extern UInt32 GetRoleText(UInt32 dwRole,
          [Out()] StringBuilder lpszRole, UInt32 cchRoleMax);

        /// <summary>
        /// Writes the localized text for a single state bit into the buffer, truncated to
        /// cchStateBitMax characters.
        /// </summary>
        [DllImport("oleacc.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [ResourceExposure(ResourceScope.None)]
        public static extern UInt32 GetStateText(MSAAStateConstants dwStateBit,
          [Out()] StringBuilder lpszStateBit, UInt32 cchStateBitMax);

        [DllImport("user32.dll", SetLastError = true)]
        [ResourceExposure(ResourceScope.None)]
        public static extern IntPtr FindWindowEx
            (IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Binds the wide entry point with both strings marshaled as UTF-16, whereas FindWindowEx
        /// above uses C#'s default ANSI marshaling.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowExW(
        [In]
        IntPtr hWndParent,
        [In]
        IntPtr hWndChildAfter,
        [In, MarshalAs(UnmanagedType.LPWStr)] string lpszClass,
        [In, MarshalAs(UnmanagedType.LPWStr)] string lpszWindow);

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into a thrown exception.
        /// </summary>
        [DllImport("oleacc.dll", CharSet = CharSet.Auto, SetLastError = true, PreserveSig = false)]
        [ResourceExposure(ResourceScope.None)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object AccessibleObjectFromWindow(
                    IntPtr hwnd,
                    uint id,
                    ref Guid iid);
        #endregion
    }
}

using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Microsoft.Office.Core;
using System.Text;
using System.Runtime.InteropServices;

namespace FSPro.Word
{
    public class MSAAHelper
    {
        /// <summary>
        /// Get all the children of current IAccessible Container
        /// </summary>
        /// <param name="accContainer"> The accessible in which to look for the child</param>
        public static IAccessible[] GetAccessibleChildren(IAccessible accContainer)
        {
            int count = 0;
            try
            {
                // A container that throws on accChildCount is treated as having no children rather
                // than failing the whole walk.
                count = accContainer.accChildCount;
            }
            catch (Exception)
            {
                count = 0;
            }             
            // The array is sized by the reported count; entries that AccessibleChildren does not
            // fill stay null, and pceltFetched is not checked.
            var results = new IAccessible[count];
            int pceltFetched = 0;
            if (count > 0)
            {
                // Start index 0 asks for children from the first one; the return code is not
                // checked.
                NativeMethods.AccessibleChildren(accContainer, 0, count, results, ref pceltFetched);
            }

            return results;
        }

        /// <summary>
        /// Look for the container by its name and role, if not found, then search its children
        /// 
        /// Return null if not found
        /// </summary>
        /// <param name="accContainer">The accessible in which to look for the children</param>
        /// <param name="name">The name to be look for</param>
        /// <param name="roleText">Expected role of the found accessible object</param>
        /// <param name="ignoreInvisible">Whether ignoring the "Invisible" object</param>
        /// <returns>The found accessible object</returns>
        public static IAccessible GetAccessibleObjectByNameAndRole(IAccessible accContainer, Regex name, string roleText, bool ignoreInvisible)
        {
            IAccessible findtarget = null;
            if (accContainer != null)
            {
                var objChildren = GetAccessibleChildren(accContainer);
                foreach (var child in objChildren)
                {
                    string childname = null;
                    string childstate = string.Empty;
                    string childrole = string.Empty;
                    try
                    {
                        childname = child.get_accName(0);
                        childstate = GetStateText((MSAAStateConstants)child.get_accState(0));
                        childrole = GetRoleText(Convert.ToUInt32(child.get_accRole(0)));
                    }
                    catch (Exception)
                    {
                        // Children that fail to report name, state or role are skipped entirely,
                        // so their subtrees are never searched.
                        continue;
                    }
                    if (ignoreInvisible)
                    {
                        // The check is on the localized state text, and GetStateText only yields a
                        // combined text for a few exact flag sets, so "invisible" is found only
                        // where that text contains it.
                        if (childstate.Contains("invisible"))
                        {
                            continue;
                        }
                    }
                    // A match needs a non-empty name, a regex hit anywhere in that name
                    // (unanchored unless the pattern anchors it) and a role text exactly equal to
                    // roleText, which is the localized text from GetRoleText.
                    if (!string.IsNullOrEmpty(childname) && name.Match(childname).Success && childrole == roleText)
                    {
                        return child;
                    }
                    // Depth-first: the whole subtree of one child is searched before its next
                    // sibling, so the first match in document order is returned, not the
                    // shallowest one.
                    findtarget = GetAccessibleObjectByNameAndRole(child, name, roleText, ignoreInvisible);
                    if (findtarget != null)
                    {
                        return findtarget;// we have to ensure that we could get first match result
                    }
                }
            }
            return findtarget;
        }

        /// <summary>
        /// Get Role Text of current Role
        /// </summary>
        /// <param name="role">The role whose text should be retrieved.</param>
        /// <returns>The role text.</returns>
        public static string GetRoleText(uint role)
        {
            // The buffer holds 1024 characters and its capacity is passed as the maximum, so
            // longer role texts are cut off, not overflowed.
            StringBuilder str = new StringBuilder(1024);
            NativeMethods.GetRoleText(role, str, (uint)str.Capacity);
            return str.ToString();
        }

        /// <summary>
        /// Get State Text of current State
        /// </summary>
        /// <param name="stateBit">The specified state.</param>
        /// <returns>The state text.</returns>
        public static string GetStateText(MSAAStateConstants stateBit)
        {
            
            int capacity = 1024;
            StringBuilder focus_str = new StringBuilder(capacity);
            StringBuilder size_str = new StringBuilder(capacity);
            StringBuilder move_str = new StringBuilder(capacity);
            StringBuilder invisible_str = new StringBuilder(capacity);
            StringBuilder unavailable_str = new StringBuilder(capacity);
            StringBuilder popup_str = new StringBuilder(capacity);
            
            // The states are compared with ==, so a branch applies only when exactly those flags
            // are set; any extra flag falls through to the single call below.
            if (stateBit == (MSAAStateConstants.STATE_SYSTEM_SIZEABLE | MSAAStateConstants.STATE_SYSTEM_MOVEABLE | MSAAStateConstants.STATE_SYSTEM_FOCUSABLE))
            {
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_FOCUSABLE, focus_str, (uint)focus_str.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_SIZEABLE, size_str, (uint)size_str.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_MOVEABLE, move_str, (uint)move_str.Capacity);
                // Joined in a fixed order with commas, for example the focusable, sizeable and
                // moveable texts become "text1,text2,text3".
                return focus_str + "," + size_str + "," + move_str;
            }
            else if (stateBit == (MSAAStateConstants.STATE_SYSTEM_INVISIBLE | MSAAStateConstants.STATE_SYSTEM_FOCUSABLE))
            {
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_FOCUSABLE, focus_str, (uint)focus_str.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_INVISIBLE, invisible_str, (uint)invisible_str.Capacity);
                return focus_str + "," + invisible_str;
            }
            else if (stateBit == (MSAAStateConstants.STATE_SYSTEM_UNAVAILABLE | MSAAStateConstants.STATE_SYSTEM_FOCUSABLE))
            {
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_FOCUSABLE, focus_str, (uint)focus_str.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_UNAVAILABLE, unavailable_str, (uint)unavailable_str.Capacity);
                return focus_str + "," + unavailable_str;
            }
            else if (stateBit == (MSAAStateConstants.STATE_SYSTEM_UNAVAILABLE | MSAAStateConstants.STATE_SYSTEM_HASPOPUP))
            {
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_HASPOPUP, popup_str, (uint)popup_str.Capacity);
                NativeMethods.GetStateText(MSAAStateConstants.STATE_SYSTEM_UNAVAILABLE, unavailable_str, (uint)unavailable_str.Capacity);
                return popup_str + "," + unavailable_str;
            }
            else {
                // For other flag sets the combined value is passed as is, which may give the text
                // of only one of its bits.
                StringBuilder str = new StringBuilder(capacity);
                NativeMethods.GetStateText(stateBit, str, (uint)str.Capacity);
                return str.ToString();
            }
        }

        /// <summary>
        /// Get all children of the specified IAccessible container, then find all of the children whose role is equal to specified role
        /// </summary>
        /// <param name="accContainer"> The accessible in which to look for children </param>
        /// <param name="roleText"> Expected role </param>
        /// <param name="accObjList"> The list to stored the found objects</param> 
        /// <param name="ignoreInvisible"> Whether ignoring the "Invisible" object </param> 
        public static void GetAccessibleObjectListByRole(IAccessible accContainer, string roleText, ref List<IAccessible> accObjList, bool ignoreInvisible)
        {
            if (accContainer != null)
            {
                var childrenCon = GetAccessibleChildren( accContainer);
                foreach (IAccessible theacc in childrenCon)
                {
                    string childrole = null;
                    string childstate = string.Empty;
                    try
                    {
                        childrole = GetRoleText(Convert.ToUInt32(theacc.get_accRole(0)));
                        childstate = GetStateText((MSAAStateConstants)theacc.get_accState(0));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (ignoreInvisible)
                    {
                        if (childstate.Contains("invisible"))
                        {
                            continue;
                        }
                    }
                    if (childrole == roleText)
                    {
                        // A match is added and its children are still searched, so nested elements
                        // with the same role are all collected, parent before descendants.
                        accObjList.Add(theacc);
                    }
                    // Children are searched even when the parent's role does not match; only
                    // invisible or unreadable children cut off their subtree.
                    GetAccessibleObjectListByRole(theacc, roleText, ref accObjList, ignoreInvisible);
                }    
            }
        }

        /// <summary>
        /// Get IAccessible container from window handle
        /// </summary>
        /// <param name="hWnd">The handle of the window in which the accessible object resides.</param>
        /// <returns>The found IAccessible container.</returns>
        public static IAccessible GetAccessibleObjectFromHandle(IntPtr hWnd)
        {
            IAccessible result = null;

            // A zero handle returns null without calling the native API.
            if (hWnd != IntPtr.Zero)
            {
                // Asking for the IAccessible interface ID with object ID 0 gets the window's own
                // accessible object.
                Guid guid = typeof(IAccessible).GUID;
                // With PreserveSig = false a failing HRESULT is thrown as an exception, so the
                // "as" cast only catches a non-IAccessible result.
                result = NativeMethods.AccessibleObjectFromWindow(hWnd, 0, ref guid) as IAccessible;
            }
            return result;
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FSCore4
{
    public static class FSCore
    {
        /// <summary>
        /// This function is a stub that allows FS to get the core dll version.
        /// </summary>
        /// <returns></returns>
        public static string ReturnClassID()
        {
            // The version comes from this library's assembly, not from the calling application.
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = asm.GetName();
            return assemblyName.Version.ToString();

        }

        /// <summary>
        /// This function returns the dll verison as a string
        /// </summary>
        /// <returns></returns>
        public static string ReturnAssmVer()
        {
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = asm.GetName();
            return assemblyName.Version.ToString();
        }

        /// <summary>
        /// This function adds a seperator to the path if it is missing
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string addseptopath(string path)
        {
            // A path that already ends with the separator is returned unchanged. A null path
            // throws a NullReferenceException.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path = path + Path.DirectorySeparatorChar.ToString();
            }
            return path;
        }

        /// <summary>
        /// This function Resizes an array - type independent
        /// </summary>
        /// <param name="oldArray"></param>
        /// <param name="newSize"></param>
        /// <returns></returns>
        public static Array ResizeArray(Array oldArray, int newSize)
        {
            int oldSize = oldArray.Length;
            // The element type of the new array matches the old one, so a string[] stays a
            // string[].
            Type elementType = oldArray.GetType().GetElementType();
            Array newArray = Array.CreateInstance(elementType, newSize);
            // Shrinking keeps the first newSize elements. Growing pads with default values, such
            // as null for reference types.
            int preserveLength = Math.Min(oldSize, newSize);
            if (preserveLength > 0) Array.Copy(oldArray, newArray, preserveLength);
            return newArray;
        }

        /// <summary>
        /// This function Resizes an array (2 dimension) - type independent
        /// </summary>
        /// <param name="oldArray"></param>
        /// <param name="newSize"></param>
        /// <returns></returns>
        public static Array ResizeArray(Array oldArray, int newSize1, int newSize2)
        {
            int oldSize = oldArray.Length;
            int OldArrayRank = oldArray.Rank;
            Logging log;
            // The second size is compared with the current length of the second dimension.
            // Any other value is logged and the original array is returned unchanged.
            if (newSize2 != oldArray.GetLength(1))
            {
                log = new Logging();
                log.Logline("Cannot change size of 2nd demension in array", "FSCore4.FSCore");
                return oldArray;
            }
            Type elementType = oldArray.GetType().GetElementType();
            Array newArray = Array.CreateInstance(elementType, newSize1, newSize2);
            int preserveLength = Math.Min(oldArray.GetLength(0), newSize1) * newSize2;
            // Array.Copy treats both arrays as flat sequences in row-major order. preserveLength
            // is the number of kept rows times the row length, so whole rows are copied.
            if (preserveLength > 0) Array.Copy(oldArray, newArray, preserveLength);
            return newArray;
        }

        /// <summary>
        /// This function is a focussed version of the system.io.temppath function.  it 
        /// ensures that is strict to a path that end in a "\"
        /// </summary>
        /// <returns></returns>
        public static string GetTempPath()
        {
            // Path.GetTempPath already returns a path ending in a separator.
            return System.IO.Path.GetTempPath();
        }

        /// <summary>
        /// THis fucntion checks to see if debug mode is enabled in the registry
        /// </summary>
        /// <returns></returns>
        public static bool CheckDebugMode()
        {
            bool retbool = false;
            string debugModeValue = "0";
            try
            {
                // The value is read from HKEY_CURRENT_USER, so the switch applies per user.
                RegistryKey tmpkey = Registry.CurrentUser.OpenSubKey("Software");
                if (tmpkey != null)
                {

                    RegistryKey tmpkey2 = tmpkey.OpenSubKey("TorlaRio");
                    if (tmpkey2 != null)
                    {
                        RegistryKey tmpkey3 = tmpkey2.OpenSubKey("FS Pro 4.2");
                        if (tmpkey3 != null)
                        {
                            // A missing DebugMode value counts as "0". Only the exact string "1"
                            // enables debug mode.
                            debugModeValue = tmpkey3.GetValue("DebugMode", "0").ToString();
                        }
                    }
                }
                if (debugModeValue == "1")
                {
                    retbool = true;
                }

            }
            catch (Exception)
            {
                retbool = false;
            }
            return retbool;
        }

    }
}

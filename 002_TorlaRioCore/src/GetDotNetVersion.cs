using Microsoft.Win32;

namespace TorlaRio.Core
{
 // https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed#net-framework-451
    public static class GetDotNetVersion
    {
        /// <summary>
        /// Minimum Release value for 4.7.1. Is471 is true for this and every later release.
        /// </summary>
        const int ReleaseKey471 = 461308; 


        public static bool Is471() {
            // Reads the 32-bit registry view of HKLM. A missing key or Release value yields false.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\")) {
                if (ndpKey != null && ndpKey.GetValue("Release") != null) {
                    // The cast assumes Release is stored as a DWORD. Any other type throws
                    // InvalidCastException.
                    int releaseKey = (int)ndpKey.GetValue("Release");
                    return releaseKey >= ReleaseKey471;
                }
                else {
                    return false;
                }

            }




        }
        /// <summary>
        /// Returns null when the key or Release value is absent, otherwise a version label.
        /// </summary>
        public static string Get45PlusFromRegistry() {
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\")) {
                if (ndpKey != null && ndpKey.GetValue("Release") != null) {
                    return CheckFor45PlusVersion((int)ndpKey.GetValue("Release"));
                }
                else {
                    return null;
                }
            }
        }


        // Checking the version using >= will enable forward compatibility,
        // however you should always compile your code on newer versions of
        // the framework to ensure your app works the same.
        private static string CheckFor45PlusVersion(int releaseKey) {
            // Thresholds are tested from highest to lowest and the first match wins, so a new one
            // must go in its ordered place. For example, 461308 maps to 4.7.1 only because 461808
            // is tested first.
            if (releaseKey >= 461808)
                return "4.7.2 or later";
            if (releaseKey >= ReleaseKey471)
                return "4.7.1";
            if (releaseKey >= 460798)
                return "4.7";
            if (releaseKey >= 394802)
                return "4.6.2";
            if (releaseKey >= 394254)
                return "4.6.1";
            if (releaseKey >= 393295)
                return "4.6";
            if (releaseKey >= 379893)
                return "4.5.2";
            if (releaseKey >= 378675)
                return "4.5.1";
            if (releaseKey >= 378389)
                return "4.5";
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return "No 4.5 or later version detected";
        }


    }
}

using TorlaRio.Core.Store;

namespace TorlaRio.Core.License
{
    /// <summary>
    /// Static facade over the license provider that caches whether validity has been checked.
    /// </summary>
    public static class LicenseHelper
    {
        /// <summary>
        /// Once true, CheckLicense skips the provider; any action that can change the license
        /// resets it.
        /// </summary>
        private static bool validityChecked = false;

        public static LicenseConfig Config { get; set; }

        public static ILicenseProvider Provider { get; set; }

        public static bool IsValid { get; private set; }
        public static string Reason { get; private set; }
        public static LicenseInfo License { get; private set; }

        private static string _fixedSessionKey;

        /// <summary>
        /// Runs on first use of the class, so the stored config and session setting are read before
        /// any call.
        /// </summary>
        static LicenseHelper()
        {
            // Falls back to the default config when nothing is stored.
            Config = StoreHelper.Read<LicenseConfig>() ?? LicenseConfig.Default;

            // When this setting exists it overrides the provider's session key.
            _fixedSessionKey = SystemSettings.Instance.GetSetting("FSProCloudSessionKey");
        }

        public static void CheckLicense()
        {
            if (!validityChecked)
                CheckValid();
        }

        public static bool CheckDemoMode()
        {
            // Until a license with a main feature has been loaded the provider decides demo mode;
            // afterwards the main feature does.
            return License?.MainFeature == null ? Provider.IsDemoVersion() : License.MainFeature.IsDemoVersion;
        }

        public static void ShowViewer()
        {
            Provider.ShowViewer();
        }

        /// <summary>
        /// In demo mode the license is revalidated instead of showing the activation window.
        /// </summary>
        public static void ShowKeyActivationWindow()
        {
            if (CheckDemoMode())
            {
                validityChecked = false;
                CheckLicense();
            }
            else
                Provider.ShowKeyActivationWindow();
        }

        public static void PerformSilentActivation()
        {
            Provider.PerformSilentActivation();
        }
        public static void Upload()
        {
            Provider.Upload();
        }
        public static void Upload(string uniqueId)
        {
            Provider.Upload(uniqueId);
        }

        public static void Refresh()
        {
            Provider.Refresh();
        }

        /// <summary>
        /// Fetches the licence stored under the unique ID: the ID becomes the stored download
        /// ID, which the provider names when it refreshes the licence from the server.
        /// </summary>
        public static void DownLoad(string uniqueId)
        {
            Config.Download.UniqueID = uniqueId;
            StoreHelper.Save(Config);
            Provider.Refresh();
            validityChecked = false;
        }

        public static void Deactivate()
        {
            Provider.Deactivate();

            //Need to recheck validity after a deactivate. This isn't done by default 
            IsValid = false;
            validityChecked = false;
        }

        public static void Transfer()
        {
            Provider.Transfer();
            //Need to recheck validity after a transfer
            validityChecked = false;
        }

        /// <summary>
        /// Does nothing when no provider has been set.
        /// </summary>
        public static void ReleaseSession()
        {
            if (Provider == null)
                return;

            Provider.ReleaseSession();

            validityChecked = false;
        }

        /// <summary>
        /// A failed refresh forces a full validity check on the next CheckLicense.
        /// </summary>
        public static bool RefreshSession()
        {
            if (!Provider.RefreshSession())
            {
                validityChecked = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Invalid until the provider validates without error. On error the checked flag stays
        /// false, so the next CheckLicense tries again.
        /// </summary>
        private static void CheckValid()
        {
            IsValid = false;
            //Check if it is valid

            Provider.ValidateLicense();
            // License is taken from the provider even when validation failed.
            License = Provider.License;
            if (Provider.HasError)
            {
                Reason = Provider.ErrorMessage;
            }
            else
            {
                validityChecked = true;
                IsValid = true;
            }
        }

        /// <summary>
        /// Without a provider a fixed key is returned. Otherwise the configured fixed key wins over
        /// the provider's key.
        /// </summary>
        public static string GetLicenseSessionKey()
        {
            if (Provider == null)
                return "TestKey13081";

            return _fixedSessionKey ?? Provider.GetLicenseSessionKey();
        }
    }
}

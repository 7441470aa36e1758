/*
 * Shared constants and process-wide flags for the add-in: program name and version strings, folder
 * names, add-in identifiers, a settings file name, and switches for window, translation-collection
 * and QA state. The static properties and InQAMode are plain mutable statics with no locking, so
 * they hold one value for the whole process. IsDevMachine is the only member with logic.
 */
using System;

namespace TorlaRio.Core {
    public static class Constants {
        public const string CompanyName = "TorlaRio";
        public const string PreviousProgramNameAndVersion = "FS Pro 5.0";
        public const string ProgramNameAndVersion = "FS Pro 6";

        public const string ProductVersion = "7.0.0";
        public const string FeedbackEmail = "exception@vendor.example";
        public const string ProgramBrandedName = "FS Pro";
        public const string RootDir = "Root6";
        public const string DataRootDir = "DataRoot6";

        public const string SolutionRoot = @"o:\";
        public const string AddinName = "TorlaRio.FSPro.Word";
        public const string AssistantAddinName = "TorlaRio.FSPro.Assistant";

        public static bool IsWindowOpen { get; set; }
        public static bool IsCollectingTranslations { get; set; }

        static bool? _dev;
        /// <summary>
        /// Computed lazily on first read by comparing Environment.MachineName with three fixed
        /// names and cached in _dev, so the check runs at most once. Assigning the setter overrides
        /// the cached result for the rest of the process.
        /// </summary>
        public static bool IsDevMachine { get { return _dev ?? (_dev = (Environment.MachineName == "DEVPC1.example" || Environment.MachineName == "DEVPC2.example" || Environment.MachineName == "DEVPC3.example")).Value; } set { _dev = value; } }
        public static bool InQAMode = false;

        public static string TargetManagerSettingsName = "TargetManagerSettings.dat";
    }
}

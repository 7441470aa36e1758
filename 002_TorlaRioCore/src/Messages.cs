/*
 * Declares the core set of user-facing message texts, each registered with the translation helper
 * when the class is first used. The static readonly fields are initialized in the order they
 * appear, and each one calls Create. Keys are namespaced with a common prefix so these entries
 * stay distinct from other message groups. The texts are the default wording, and some contain
 * format placeholders for the caller to fill in.
 */
using System.IO;
using TorlaRio.Core.I18n;

namespace TorlaRio.Core {
    public static class Messages {
        const string KeyPrefix = "Messages.Core.";
        /// <summary>
        /// Builds the key as prefix plus name, e.g. "DirectoryMissing" becomes
        /// "Messages.Core.DirectoryMissing". The field then holds whatever AddConstant returns.
        /// </summary>
        static AppMessage Create(string name, string text) {
            return TranslationHelper.AddConstant(new AppMessage(KeyPrefix + name, text));
        }

        /// <summary>
        /// Expects two format arguments: {0} for what the folder is for and {1} for the folder
        /// itself.
        /// </summary>
        public static readonly AppMessage DirectoryMissing = Create("DirectoryMissing", "Folder for {0} missing: {1}");
        public static readonly AppMessage FileMissing = Create("FileMissing", "File for {0} missing.");
        public static readonly AppMessage NoEndDate = Create("NoEndDate", "No end date");
        public static readonly AppMessage EnterEmail = Create("EnterEmail", "Please enter your email address and your name.");
        public static readonly AppMessage EnterProvidedEmail = Create("EnterProvidedEmail", "Please enter your registration email and password or the one that has been provided to you.");
        public static readonly AppMessage NoMoreTrials = Create("NoMoreTrials", "A Trial is not available anymore.");
        public static readonly AppMessage RetrievePassword = Create("RetrievePassword", "I forgot my password");
        public static readonly AppMessage MainGroupCaptionNoTrial= Create("MainGroupCaptionNoTrial", "I have an IM Account");
        public static readonly AppMessage MainGroupCaptionTrial = Create("MainGroupCaptionTrial", "Try FS Pro for 30 days");
        public static readonly AppMessage LoginActionTrial = Create("LoginActionTrial", "Request Password");
        public static readonly AppMessage LoginActionNoTrial = Create("LoginActionNoTrial", "Start FS Pro 2020");
        public static readonly AppMessage TryForFree = Create("TryForFree", "Try FS Pro 2020 for free");
        public static readonly AppMessage ThirtyDayTrial = Create("ThirtyDayTrial", "30 day trial");
        public static readonly AppMessage NetworkSettings = Create("NetworkSettings", "Network settings...");
    }
}

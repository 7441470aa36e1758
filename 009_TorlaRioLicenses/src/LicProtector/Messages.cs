/*
 * Defines the licensing messages as shared static AppMessage values, each built by one helper that
 * prefixes its key and registers it with TranslationHelper. Every field is created by Create
 * during the static initialization of Messages, which the runtime completes before any field is
 * first read. Registration therefore happens as a side effect of that first use, not through an
 * explicit call. Callers read the fields directly, and each stored value is whatever AddConstant
 * hands back, not necessarily the AppMessage built here.
 */
using TorlaRio.Core.I18n;

namespace TorlaRio.Licenses.LicProtector
{
    /// <summary>
    /// Static holder, so it is never instantiated. The fields are its only public surface, and the
    /// key text after the prefix repeats each field name by hand.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// Shared start of every key. For example, Create("LicenceExpired", ...) yields the key
        /// "Messages.License.LicenceExpired". Being const, it is fixed at compile time, so the
        /// field initializers can use it regardless of their order.
        /// </summary>
        const string KeyPrefix = "Messages.License.";

        /// <summary>
        /// Builds the full key by concatenating the prefix and the name, and wraps it with the
        /// given text in a new AppMessage. It returns the result of AddConstant, so every message
        /// passes through the translation registry once, when its field is initialized.
        /// </summary>
        static AppMessage Create(string name, string text)
        {
            return TranslationHelper.AddConstant(new AppMessage(KeyPrefix + name, text));
        }

        /// <summary>
        /// A single comma-separated declaration holds all the fields, and their initializers run
        /// top to bottom in textual order, so registration order follows this list. The name
        /// argument is the only source of each key, so keep names unique, and remember that
        /// changing a name changes the key AddConstant receives even if the field is not renamed.
        /// The CallHomeInProgress text carries a {0} composite-format item, so whoever formats it
        /// must supply one argument.
        /// </summary>
        public static readonly AppMessage
            LicencePassed = Create("LicencePassed", "Licence is Passed"),
            LicenceDemoMode = Create("LicenceDemoMode", "Licence is in Demo Mode"),
            LicFileNotRegistered = Create("LicFileNotRegistered", "Lic File Not Registered"),
            ModuleIsNo = Create("ModuleIsNo", "Module Is No"),
            DoNotContinue = Create("DoNotContinue", "Do Not Continue"),
            LicenceExpired = Create("LicenceExpired", "Licence Expired"),
            DemoLicenceExpired = Create("DemoLicenceExpired", "Demo Licence Expired"),
            TooManyModuleUser = Create("TooManyModuleUser", "TooMany Module User"),
            UserIsDeactivated = Create("UserIsDeactivated", "User IsDeactivated"),
            NoLicFileAccess = Create("NoLicFileAccess", "No LicFile Access"),
            NoRegistryAccess = Create("NoRegistryAccess", "No Registry Access"),
            ModuleNotFound = Create("ModuleNotFound", "Module Not Found"),
            KeyAlreadyUsed = Create("KeyAlreadyUsed", "Key Already Used"),
            KeyNotReadable = Create("KeyNotReadable", "Key Not Readable"),
            InvalidLicence = Create("InvalidLicence", "Invalid Licence"),
            InvalidInstCode = Create("InvalidInstCode", "Invalid InstCode"),
            InvalidLicFile = Create("InvalidLicFile", "Invalid LicFile"),
            WebserviceError = Create("WebserviceError", "Webservice Error"),
            NoUser = Create("NoUser", "No User"),
            NoItem = Create("NoItem", "No Item"),
            EntryNotFound = Create("EntryNotFound", "Entry Not Found"),
            InvalidType = Create("InvalidType", "Invalid Type"),
            ModuleExists = Create("ModuleExists", "Module Exists"),
            InvalidParameter = Create("InvalidParameter", "Invalid Parameter"),
            InsufficientLicence = Create("InsufficientLicence", "Insufficient Licence"),
            UserCancel = Create("UserCancel", "User Cancel"),
            UnsupportedVersion = Create("UnsupportedVersion", "Unsupported Version"),
            UnknownLanguage = Create("UnknownLanguage", "Unknown Language"),
            NotImplemented = Create("NotImplemented", "Not Implemented"),
            SysdateChanged = Create("SysdateChanged", "Sysdate Changed"),
            LicTampered = Create("LicTampered", "Lic Tampered"),
            UnhandledError = Create("UnhandledError", "Unhandled Error"),
            LicenseServerError = Create("LicenseServerError", "There was an error contacting the license server, contact your system administrator if the problem persists."),
            LicenseInUse = Create("LicenseInUse", "License already in use on another system."),
            LicenseDenied = Create("LicenseDenied", "License denied,  contact your system administrator for assitance."),
            SessionCouldNotBeRefreshedError = Create("SessionCouldNotBeRefreshedError", "The license session could not be refreshed. If the problems persist FSPRO will stop working"),
            ServerLicenseInvalid = Create("ServerLicenseInvalid", "You cannot use FS Pro past the demo without obtaining a server license."),
            CallHomeInProgress = Create("CallHomeInProgress", "Please wait while {0} checks your license status."),
            PasswordIsSent = Create("PasswordIsSent", "A password to your email address. Please use this password to log in FSPRO."),
            UnknownError = Create("UnknownError", "An unknown error has occurred, please contact your administrator or support at *help@vendor.example*."),
            NotAuthorized = Create("NotAuthorized", "Oops! Seems like you used the wrong username or password. Please retry or contact us at *help@vendor.example* if this problem persists."),
            MaximumSystemsReached = Create("MaximumSystemsReached", "The maximum number of systems has been reached. (*https://support.vendor.example/hc/en-us/articles/202957752-I-have-an-FS-Pro-2013-License-How-many-computers-can-I-use-it-on-*)"),
            AccountToTrialExists = Create("AccountToTrialExists", "The account to trial exists."),
            NoLicense = Create("NoLicense", "No license availabe, if you have purchased a licences it may not be linked to your email. Please login to the FS Pro Console to assign it or contact support at *help@vendor.example*"),
            ConnectionError = Create("ConnectionError", "Connection to license server cannot be established. Please check your Firewall (*http://support.vendor.example/hc/en-us/articles/115003489449-How-do-I-open-the-firewall-to-activate-FS-Pro-2020-*) settings or contact your system administrator."),
            ConnectionFailed = Create("ConnectionFailed", "A connection to the FS Pro License Manager could not be established, please check your proxy settings are correct."),
            AccountHasValidLicense = Create("AccountHasValidLicense", "Your have a valid FS Pro 2020 license! Please login using your IM Account credentials or use Retrieve Password to reset your password."),
            TrialAddedForExistingAccount = Create("TrialAddedForExistingAccount", "Your FS Pro 2020 trial is now active! Please login using your IM Account credentials or use Retrieve Password to reset your password."),
            RequestExistsForEmail = Create("RequestExistsForEmail", "Your FS Pro 2020 trial was already active! Please login using your IM Account credentials or use Retrieve Password to reset your password.")
            ;
    }
}

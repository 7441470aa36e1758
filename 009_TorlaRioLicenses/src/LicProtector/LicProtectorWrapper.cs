/*
 * Adapts a COM licensing component to the application's license provider and online validator
 * interfaces. Most operations build a fresh protector through ReadSettings, which tries the 3.13
 * class and falls back to 3.12, configures it from LicenseSettings and the shared
 * LicenseHelper.Config, and hands it with Quit to a DisposableObject in a using block. Most
 * operations then call PrepareAdvanced on the file from GetLicensePath, act on the license, and
 * turn failing status codes into ErrorMessage or an InvalidLicenseException. Validate is the main
 * path: it places the license file, checks the main module, uploads once, fills License with
 * per-feature data and may run CallHome, which keeps its schedule in a stored CallHomeInfo. Static
 * helpers copy the license file between its configured, virtual-store and install locations so
 * validation reads the newest copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI.Dialogs;
using TorlaRio.LicenseLogs.Models;

namespace TorlaRio.Licenses.LicProtector
{
    /// <summary>
    /// Holds no open protector between calls, so state that must survive a call lives in License,
    /// ErrorMessage or the persisted LicenseHelper.Config and CallHomeInfo.
    /// </summary>
    public class LicProtectorWrapper : ILicenseProvider, ILicenseOnlineValidator
    {
        /// <summary>
        /// Supplies the product name and the main and server feature codes passed to every module
        /// call.
        /// </summary>
        private readonly ProductInfo ProductInfo;
        /// <summary>
        /// Settings read by ReadSettings each time a protector is built; the constructor may fill
        /// in its image paths.
        /// </summary>
        private readonly LicenseSettings Settings;
        /// <summary>
        /// Optional factory for the proxy used by the license log POST in LogLicense; null means
        /// the request keeps its default proxy.
        /// </summary>
        private Func<IWebProxy> _proxyProvider;
        /// <summary>
        /// Stays null unless the caller gave a value, and ReadSettings only calls SetLogging when
        /// it has one.
        /// </summary>
        private bool? _licenseLogging;

        /// <summary>
        /// Uses LicenseSettings.Default for the settings and forwards everything else unchanged.
        /// </summary>
        public LicProtectorWrapper(ProductInfo productInfo, bool? licenseLogging, Func<IWebProxy> proxyProvider) : this(productInfo, LicenseSettings.Default, licenseLogging, proxyProvider)
        {
        }

        /// <summary>
        /// Default release action for the protector wrappers; PerformSilentActivation uses
        /// QuitSilent instead so the wizard pages are switched back on first.
        /// </summary>
        private Action<ILicenseProtector> Quit = lic => lic.Quit();

        /// <summary>
        /// Writes default logo and background paths into the settings instance passed in when they
        /// are empty, so later ReadSettings calls always pass an image path to SetRegisterSettings.
        /// </summary>
        public LicProtectorWrapper(ProductInfo productInfo, LicenseSettings settings, bool? licenseLogging, Func<IWebProxy> webProxy)
        {
            ProductInfo = productInfo;
            this.Settings = settings;
            _proxyProvider = webProxy;
            if (string.IsNullOrEmpty(Settings.Logo))
            {
                Settings.Logo = StoreRegistry.ProgFilesFile("license.jpg", "Licensing Logo");
            }

            if (string.IsNullOrEmpty(Settings.BackGroundImagePath))
            {
                Settings.BackGroundImagePath = StoreRegistry.ProgFilesFile("license-bg.jpg", "Licensing Background");
            }

            if (licenseLogging.HasValue) _licenseLogging = licenseLogging.Value;
        }

        /// <summary>
        /// Empty or null means no error; Validate clears it at the start and IsDemoVersion sets it
        /// when preparation fails.
        /// </summary>
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Replaced as a whole by Validate; Refresh appends features to the instance already stored
        /// here.
        /// </summary>
        public LicenseInfo License { get; private set; }

        public bool HasError
        {
            // A message of either null or "" counts as no error.
            get { return !string.IsNullOrEmpty(ErrorMessage); }
        }

        /// <summary>
        /// Module id used for all main-feature queries; it comes from ProductInfo, not from the
        /// license file.
        /// </summary>
        public string MainModuleId
        {
            get { return ProductInfo.MainFeatureCode.Code; }
        }

        /// <summary>
        /// Public entry that runs the full Validate sequence, including file placement, one-time
        /// upload and the optional call home.
        /// </summary>
        public void ValidateLicense()
        {
            Validate();
        }

        /// <summary>
        /// Answers true both for a real demo license and when the file cannot be prepared, so a
        /// failed preparation is reported as demo with ErrorMessage set.
        /// </summary>
        public bool IsDemoVersion()
        {
            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
            {
                var obj = license.Object;
                // Uses LicenseHelper.Config.Path directly rather than GetLicensePath, so an empty
                // configured path is passed through as is.
                var result = obj.PrepareAdvanced(LicenseHelper.Config.Path, SecureData.ReadKey);
                // Demo mode and passed are the two statuses that let the stored value be read; any
                // other status stops here.
                if (result != LicenceProtectorStatus.lpLicenceDemoMode && result != LicenceProtectorStatus.lpLicencePassed)
                {
                    ErrorMessage = obj.GetErrorMessage(result);
                    return true;
                }
                var isDemo = obj.GetVal(MainModuleId, "DMO");
                // bool.Parse accepts only "True" or "False" ignoring case, so any other stored
                // text throws a FormatException.
                return bool.Parse(isDemo);
            }
        }

        /// <summary>
        /// Activates from the serial key stored in configuration without showing wizard pages; each
        /// failing step is logged and the method returns without throwing.
        /// </summary>
        public void PerformSilentActivation()
        {
            var key = LicenseHelper.Config.SerialKey;
            if (string.IsNullOrEmpty(key))
            {
                LogHelper.Info("Serial key is not available to perform silent activation");
                return;
            }
            // On server editions the license file is left where it is; elsewhere it is first
            // copied to the install location and the configured path updated.
            var isServer = WinHelper.IsServerVersion();
            if (!isServer) EnsureLicenseFileLocation(true);
            // QuitSilent turns the three wizard pages back on before quitting, undoing the flags
            // set below.
            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), QuitSilent))
            {
                var obj = license.Object;
                var result = obj.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);
                // The pages are switched off before preparation and again after
                // ApplyActivationKey, so no wizard page shows during either the key step or the
                // web registration.
                obj.ShowWAStartPage = false;
                obj.ShowWAProgressPage = false;
                obj.ShowWAResultPage = false;
                // Only a passed status continues, so a file still in demo mode ends the silent
                // activation here.
                if (result != LicenceProtectorStatus.lpLicencePassed)
                {
                    LogHelper.Error("PrepareAdvanced failed while performing silent activation with result "+result);
                    return;
                }
                result = obj.ApplyActivationKey(key);
                if (result != LicenceProtectorStatus.lpLicencePassed)
                {
                    LogHelper.Error("ApplyActivationKey failed while performing silent activation with result " + result);
                    return;
                }
                obj.ShowWAStartPage = false;
                obj.ShowWAProgressPage = false;
                obj.ShowWAResultPage = false;
                // The name argument is the per-machine computer name or per-user Windows user plus
                // "License", for example "PC01License"; for other license types it is just
                // "License".
                result = obj.WebRegisterExt(ProductInfo.Name, MainModuleId, key, string.Empty, false,
                            string.Format("{0}License", CheckUserOrSystemName(obj)), string.Empty, false);
                if (result != LicenceProtectorStatus.lpLicencePassed)
                {
                    LogHelper.Error("WebRegisterExt failed while performing silent activation with result " + result);
                    return;
                }
                LogHelper.Info("WebRegisterExt succeeded while performing silent activation");
                // Reached only after a passed result, so this call sees lpLicencePassed.
                CheckForError(obj, result);
            }
        }

        /// <summary>
        /// Uploads the license under the given unique id, using the description and encryption code
        /// from the download configuration, then refreshes the protector.
        /// </summary>
        public void Upload(string uniqueId)
        {
            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
            {
                var obj = license.Object;
                var result = obj.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);

                // A file that prepares only in demo mode also throws here, since only a passed
                // status continues.
                if (result != LicenceProtectorStatus.lpLicencePassed)
                {
                    throw new InvalidLicenseException(obj.GetErrorMessage(result));
                }

                result = obj.UploadLic(ProductInfo.Name, ProductInfo.MainFeatureCode.Code, uniqueId,
                    LicenseHelper.Config.Download.FileDescription, LicenseHelper.Config.Download.EncryptionCode, true);

                CheckForError(obj, result);
                obj.Refresh();
            }
        }

        /// <summary>
        /// Does nothing unless configuration enables the viewer; the preparation status is not
        /// checked before showing it.
        /// </summary>
        public void ShowViewer()
        {
            if (LicenseHelper.Config.ShowLicenseViewer)
            {
                using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
                {
                    var obj = license.Object;
                    obj.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);
                    obj.ShowLicViewer();
                }
            }
        }

        /// <summary>
        /// Calls ApplyActivationKey with an empty key and, when that passes for a non-demo license,
        /// uploads the license through a separate protector instance.
        /// </summary>
        public void ShowKeyActivationWindow()
        {
            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
            {
                var obj = license.Object;
                obj.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);

                var result = obj.ApplyActivationKey(string.Empty);

                // IsDemo prepares the protector again before reading its stored value.
                if (!IsDemo(obj) && result == LicenceProtectorStatus.lpLicencePassed)
                {
                    UploadLicense(false);
                }

                CheckForError(obj, result);
            }
        }

        /// <summary>
        /// Forces an online module check with wizard pages hidden, then appends one FeatureInfo per
        /// module to the current License.
        /// </summary>
        public void Refresh()
        {
            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
            {
                var obj = license.Object;

                obj.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);

                // Pages are hidden only around CheckModule and switched back on before Refresh.
                EnableShowActivationPopup(obj, false);
                var result = CheckModule(obj, GetSerialKey(obj));
                EnableShowActivationPopup(obj, true);
                obj.Refresh();

                foreach (var module in GetModuleList(obj))
                {
                    // Every module is marked demo or not from the single main-module result,
                    // unlike Validate which asks per module.
                    CollectLicenseInfo(obj, result == LicenceProtectorStatus.lpLicenceDemoMode, License, module);
                }

                CheckForError(obj, result);
            }
        }

        /// <summary>
        /// Deactivates the main module with its serial; demo licenses are left alone and nothing is
        /// sent.
        /// </summary>
        public void Deactivate()
        {
            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
            {
                var obj = license.Object;
                obj.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);

                if (IsDemo(obj))
                {
                    return;
                }

                var nameSelectorText = CheckUserOrSystemName(obj);
                // The send flag is true and the name is built the same way as in
                // PerformSilentActivation, for example "PC01License".
                var result = obj.DeactivateModule(ProductInfo.Name, MainModuleId, obj.GetSerial(MainModuleId), true,
                    string.Format("{0}License", nameSelectorText),
                    LicenseHelper.Config.Download.EncryptionCode);

                CheckForError(obj, result);
            }
        }

        /// <summary>
        /// Transfers the main module license; this method does not prepare the protector itself,
        /// but the IsDemo check does.
        /// </summary>
        public void Transfer()
        {
            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
            {
                var obj = license.Object;

                if (IsDemo(obj))
                {
                    return;
                }

                var result = obj.TransferLicence(ProductInfo.Name, MainModuleId, obj.GetSerial(MainModuleId));
                CheckForError(obj, result);
            }
        }

        /// <summary>
        /// Runs a scheduled online check of the main module and records its outcome in the stored
        /// CallHomeInfo, which is saved whether or not a check ran.
        /// </summary>
        public void CallHome()
        {
            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
            {
                var obj = license.Object;
                obj.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);
                var info = StoreHelper.Read<CallHomeInfo>();
                // With no stored record, a new one is started whose activation date comes from the
                // stored value when it is a string, else from now.
                if (info == null)
                {
                    info = new CallHomeInfo();
                    // DateTime.Parse uses the current culture and throws on text it cannot read.
                    var date = obj.GetVal(MainModuleId, "LAM") is string lam ? DateTime.Parse(lam) : DateTime.Now;
                    info.ActivatedOn = date;
                    // A parsed date in the year 1899 is replaced by the current time.
                    if (info.ActivatedOn.Value.Year == 1899)
                    {
                        info.ActivatedOn = DateTime.Now;
                    }
                }

                if (CallHomeValidator.ShouldCallNow(info))
                {
                    EnableShowActivationPopup(obj, false);
                    // The check runs on a helper thread while a progress dialog is shown, and
                    // Result is read after the dialog returns.
                    var checkThread = new ThreadHelper<ILicenseProtector, LicenceProtectorStatus>(x => CheckModule(x, GetSerialKey(x)), obj);
                    DialogManager.ShowProgress(checkThread, Messages.CallHomeInProgress, new[] { "FS Pro" });
                    var result = checkThread.Result;
                    EnableShowActivationPopup(obj, true);

                    // Success clears all failure fields and resets the failed-attempt counter to
                    // zero.
                    if(result == LicenceProtectorStatus.lpLicencePassed)
                    {
                        info.LastSuccessfulOn = DateTime.Now;
                        info.LastFailedOn = null;
                        info.LastFailedReason = string.Empty;
                        info.NumOfFailedAttemts = 0;
                    }
                    else
                    {

                        // The validator returns a pair whose first item is a message and whose
                        // second is passed on with it to OnOnlineCheckFailed; an empty message
                        // raises no event.
                        var failedInfo = CallHomeValidator.ValidateNewCall(info, obj.GetErrorMessage(result), (int)result);

                        if (!string.IsNullOrEmpty(failedInfo.Item1))
                        {
                            OnOnlineCheckFailed?.Invoke(failedInfo.Item1, failedInfo.Item2);
                        }

                        info.LastFailedOn = DateTime.Now;
                        info.LastFailedReason = failedInfo.Item1;
                        // The counter grows by one per failed check and is reset only by a later
                        // success.
                        info.NumOfFailedAttemts++;
                    }

                }
                // cache knowledge of online call
                info.LastTimeCheckedFor = DateTime.Now;
                // Saved after every run, so LastTimeCheckedFor moves forward even when
                // ShouldCallNow said no call was due.
                StoreHelper.Save(info);
                
            }
        }

        /// <summary>
        /// Picks the key to identify this installation: the main module serial, else the last entry
        /// of the stored comma list, else another stored value, else a new GUID.
        /// </summary>
        public string GetSerialKey(ILicenseProtector license)
        {
            var key = license.GetSerial(MainModuleId);
            if (key == null)
            {
                // For a stored list "A,B,C" this yields "C"; Split always returns at least one
                // entry, so a non-null list gives a non-null string, possibly empty.
                key = license.GetVal(MainModuleId, "KYS").Split(',').ToList().LastOrDefault();
                if (key == null)
                {
                    key = license.GetVal(MainModuleId, "MVD");
                }
            }

            // A random GUID is used only when every lookup above gave null, so such calls do not
            // repeat the same id.
            return key ?? Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Uploads with the activation window suppressed, using the serial key and a new GUID as
        /// name.
        /// </summary>
        public void Upload()
        {
            UploadLicense(false);
        }

        /// <summary>
        /// Release action for silent activation: if any of the three wizard page flags is off, all
        /// three are set back on before Quit.
        /// </summary>
        private void QuitSilent(ILicenseProtector lic)
        {
            if (!lic.ShowWAStartPage || !lic.ShowWAProgressPage || !lic.ShowWAResultPage)
            {
                //Fallback to the original state
                lic.ShowWAStartPage = true;
                lic.ShowWAProgressPage = true;
                lic.ShowWAResultPage = true;
            }
            lic.Quit();
        }

        /// <summary>
        /// Opens its own protector, separate from any the caller holds; the serial key is read
        /// before the preparation status is checked.
        /// </summary>
        private void UploadLicense(bool showActivateWindow = false)
        {
            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
            {
                var obj = license.Object;
                var result = obj.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);
                var serialKey = GetSerialKey(obj);
                // Only a passed status continues; any other status throws InvalidLicenseException
                // with the component's message.
                if (result != LicenceProtectorStatus.lpLicencePassed)
                {
                    throw new InvalidLicenseException(obj.GetErrorMessage(result));
                }

                // With the default false, all wizard pages are hidden during the upload and
                // switched back on afterwards.
                if (!showActivateWindow)
                {
                    EnableShowActivationPopup(obj, false);
                }

                // Arguments are the product name, main module code, serial key, a fresh GUID as
                // name, and the download encryption code, with activation creation allowed.
                result = obj.UploadLic(ProductInfo.Name, ProductInfo.MainFeatureCode.Code, serialKey, Guid.NewGuid().ToString(),
                    LicenseHelper.Config.Download.EncryptionCode, true);

                if (!showActivateWindow)
                {
                    EnableShowActivationPopup(obj, true);
                }
                CheckForError(obj, result);
                obj.Refresh();
            }
        }

        /// <summary>
        /// Sets the start, progress and result page flags together, so the three always change as
        /// one.
        /// </summary>
        private void EnableShowActivationPopup(ILicenseProtector license, bool enable)
        {
            license.ShowWAStartPage = enable;
            license.ShowWAProgressPage = enable;
            license.ShowWAResultPage = enable;
        }

        /// <summary>
        /// Prepares the file again before the module check so it can run on a protector that was
        /// used for other calls; the check is forced and requests license data.
        /// </summary>
        private LicenceProtectorStatus CheckModule(ILicenseProtector license, string serialKey)
        {
            license.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);
            var result = license.CheckModule(ProductInfo.Name, MainModuleId, serialKey, true
                , true, string.Empty, string.Empty, false);

            CheckForError(license, result);
            return result;
        }

        /// <summary>
        /// Copies the license file to the install location before uninstall without changing the
        /// configured path.
        /// </summary>
        public static void BackupForUninstall()
        {
            EnsureLicenseFileLocation(false);

        }

        /// <summary>
        /// Compares the configured license location with the current license path and, when they
        /// differ, copies the current file back to the configured location, moving any older file
        /// there to a .bak name first.
        /// </summary>
        public static void RestoreForInstall()
        {
            var vsName = GetLicensePath();

            var oldName = string.IsNullOrEmpty(LicenseHelper.Config.Path)
                ? StoreRegistry.ProgFilesFile("Data\\fspro.lic", null)
                : LicenseHelper.Config.Path; //try to restore the old license if available.
            if (oldName != vsName)
            {
                // The existing file is moved away when it is missing or older than the current
                // license file, so the newest copy wins.
                if (!File.Exists(oldName) || File.GetLastWriteTimeUtc(oldName) < File.GetLastWriteTimeUtc(vsName)
                )
                {
                    var backupName = vsName + ".bak";
                    // File.Move throws when the target exists, so a previous backup is deleted
                    // first.
                    if (File.Exists(backupName)) File.Delete(backupName);
                    File.Move(oldName, backupName);
                }

                File.Copy(vsName, oldName); //Move back the previous file so that its in the old location
            }
        }

        /// <summary>
        /// Full validation run; ErrorMessage is cleared before any check so stale messages from an
        /// earlier run do not survive.
        /// </summary>
        private void Validate()
        {
            // Runs before the protector is built so the component reads the file from its restored
            // location.
            RestoreForInstall();

            ErrorMessage = string.Empty;

            using (var license = new DisposableObject<ILicenseProtector>(ReadSettings(), Quit))
            {
                var obj = license.Object;

                var preparedResult = LicenceProtectorStatus.lpLicencePassed;
                var licenseInfo = new LicenseInfo();
                var isServer = WinHelper.IsServerVersion();
                string moduleTag = String.Empty;
                // May throw InvalidLicenseException when no license file exists at the current
                // path.
                if (!isServer) EnsureLicenseFileLocation(true);
                // The plain Prepare result is kept and compared later with the PrepareAndCheck
                // result to decide whether to call home.
                var prepareResult = obj.Prepare(GetLicensePath(), SecureData.ReadKey);
                
                // Checks the main module using the Windows user without quitting the component,
                // and returns its status.
                preparedResult =
                    obj.PrepareAndCheck(GetLicensePath(), SecureData.ReadKey, MainModuleId, string.Empty, true, false, ref moduleTag);
                // This status ends validation with only ErrorMessage set; License keeps whatever
                // an earlier run stored.
                if (preparedResult == LicenceProtectorStatus.lpDoNotContinue)
                {
                    ErrorMessage = obj.GetErrorMessage(preparedResult);
                    return;
                }

                // Sends the license log at most once every 30 days.
                LogLicense(obj);

                // The first passed non-demo validation uploads the license and records UploadDone
                // in saved configuration, so later runs skip it.
                if (!IsDemo(obj) && !LicenseHelper.Config.UploadDone &&
                    preparedResult == LicenceProtectorStatus.lpLicencePassed)
                {
                    UploadLicense(false);
                    LicenseHelper.Config.UploadDone = true;
                    StoreHelper.Save(LicenseHelper.Config);
                }

                // True only when the status is lpDoNotContinue and web activation reports 1; in
                // that case no error message is set below.
                var hasExpired = preparedResult == LicenceProtectorStatus.lpDoNotContinue
                                 && obj.GetWebActivation(MainModuleId) == 1;

                foreach (var module in GetModuleList(obj))
                {
                    // Unlike Refresh, each module's demo flag is read from its own stored value.
                    CollectLicenseInfo(obj, IsDemo(obj, module), licenseInfo, module);
                }

                License = licenseInfo;

                // Demo and passed are accepted; any other status stores the component's message as
                // ErrorMessage.
                if (!IsStatusDemoOrApproved(preparedResult) && !hasExpired)
                {
                    ErrorMessage = obj.GetErrorMessage(preparedResult);
                }
                if (isServer)
                {
                    // On servers the server feature must also be valid; demo mode counts as valid
                    // but ValidServerVersion is set only on a passed result.
                    var serverLicenseResult = ValidateModule(obj, ProductInfo.ServerFeatureCode.Code);
                    var isValid = serverLicenseResult == LicenceProtectorStatus.lpLicencePassed ||
                                  serverLicenseResult == LicenceProtectorStatus.lpLicenceDemoMode;
                    License.MainFeature.ValidServerVersion = serverLicenseResult ==
                                                             LicenceProtectorStatus.lpLicencePassed;
                    if (!isValid)
                    {
                        // The localized server message replaces any earlier error message and is
                        // also shown in a dialog.
                        ErrorMessage = Messages.ServerLicenseInvalid.Text;

                        // Show server license invalid messagebox.
                        new DialogMsg(null, ErrorMessage, "FS Pro", DialogMsg.ButtonType.OK,
                            DialogMsg.IconType.Exclamation).Show();
                    }
                }

                // The call home runs only when web activation is done, LicenceVerification is 1
                // and both preparation calls returned the same status.
                if (WebActivationStatus(obj) == ActivationStatus.Done && obj.LicenceVerification==1 && prepareResult == preparedResult) {

                    CallHome();
                }

            }

           
        }

        /// <summary>
        /// Reads a configuration value through the native 3.12 interface and compares it with the
        /// given value by string equality.
        /// </summary>
        private bool HasData(global::LicProtector.LicProtectorEXE312 license, string key, string value)
        {
            return ((global::LicProtector.ILicProtectorEXE312)license).GetConfig(key) == value;
        }

        /// <summary>
        /// Picks the identity used for naming registrations and deactivations from the license
        /// type: computer name for per-machine, Windows user for per-user, empty otherwise.
        /// </summary>
        private string CheckUserOrSystemName(ILicenseProtector license)
        {
            switch (LicenseInfoToken.LicenseTypeInfo(license.GetVal(MainModuleId, "LTY")))
            {
                case LicenseType.PerMachine:
                    return license.GetLPComputername();
                case LicenseType.PerUser:
                    return license.GetLPWindowsUser();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// True for demo mode or passed, the two statuses validation accepts.
        /// </summary>
        private bool IsStatusDemoOrApproved(LicenceProtectorStatus licenseStatus)
        {
            return licenseStatus == LicenceProtectorStatus.lpLicenceDemoMode ||
                   licenseStatus == LicenceProtectorStatus.lpLicencePassed;
        }

        /// <summary>
        /// True only for the demo-mode status.
        /// </summary>
        private bool IsStatusDemo(LicenceProtectorStatus licenseStatus)
        {
            return licenseStatus == LicenceProtectorStatus.lpLicenceDemoMode;
        }

        /// <summary>
        /// Requests the module ids without names or types and splits them on ';', so "A;B" gives
        /// two ids and an empty list gives one empty entry.
        /// </summary>
        private string[] GetModuleList(ILicenseProtector license)
        {
            return license.GetModuleList(false, false).Split(';');
        }

        /// <summary>
        /// Validates a single module using the Windows user rather than a given user name.
        /// </summary>
        private LicenceProtectorStatus ValidateModule(ILicenseProtector license, string moduleId)
        {
            return license.Validate(moduleId, string.Empty, true);
        }

        private void CheckForError(ILicenseProtector license, LicenceProtectorStatus status)
        {
            if (status != LicenceProtectorStatus.lpLicencePassed)
            {
            }
        }

        /// <summary>
        /// Builds one FeatureInfo for a module and adds it to the given LicenseInfo; the server
        /// feature is skipped so it never appears in the feature list.
        /// </summary>
        private void CollectLicenseInfo(ILicenseProtector license, bool isDemo, LicenseInfo licenseInfo, string moduleId)
        {
            if (ProductInfo.ServerFeatureCode.Code == moduleId)
            {
                return;
            }

            var modInfo = new FeatureInfo
            {
                Name = license.ModuleName(moduleId),
                ValidUntil = license.ExpiredOn(moduleId),
                IsDemoVersion = isDemo,
                LicenseType = LicenseInfoToken.LicenseTypeInfo(license.GetVal(moduleId, "LTY"))
            };
            // Dates before 1950 or in 2050 or later become null, so 2049-12-31 is kept while
            // 2050-01-01 is dropped.
            if (modInfo.ValidUntil.Value.Year < 1950 || modInfo.ValidUntil.Value.Year >= 2050)
                modInfo.ValidUntil = null;
            // The main module's FeatureInfo is also stored as MainFeature, so both references
            // point to the same object.
            if (ProductInfo.MainFeatureCode.Code == moduleId)
            {
                modInfo.Code = ProductInfo.MainFeatureCode;
                licenseInfo.MainFeature = modInfo;
            }

            // Only modules with a non-empty serial get key data, marked as a serial key.
            var key = license.GetSerial(moduleId);
            if (!string.IsNullOrEmpty(key))
            {
                modInfo.LicenseKey = new FeatureInfo.KeyData
                {
                    Key = key,
                    IsSerialKey = true
                };
            }

            licenseInfo.Features.Add(modInfo);
        }

        /// <summary>
        /// Makes the install location hold the newest license file, preferring a newer
        /// virtual-store copy of the configured file, and with updateSetting saves the install
        /// location as the configured path.
        /// </summary>
        private static void EnsureLicenseFileLocation(bool updateSetting)
        {
            var vsName = GetLicensePath();

            // Throws before touching any file when the current license file does not exist.
            if (!File.Exists(vsName)) throw new InvalidLicenseException("License file not in place");

            var installPath = Path.Combine(StoreRegistry.LocationOf<LicenseConfig>(), "fspro.lic");
            // When the current path already is the install path, nothing is copied and the
            // configuration is left as is.
            if (vsName != installPath)
            {
                //It was not the install path, this should only happen for a first time install. Its better to overwrite it completely.
                //If the file was actually updated, take precedence over no write file.
                //First try to find it in the virtual store
                //Get the full path (takes care of things like fspro.lic.lic and not only fspro.lic)
                var vsNameFullPath = Path.GetFullPath(vsName);
                // Mirrors the full path under the local VirtualStore folder without its root, for
                // example C:\Data\fspro.lic becomes VirtualStore\Data\fspro.lic under local
                // application data.
                var virtualName = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VirtualStore",
                    vsNameFullPath.Substring(Path.GetPathRoot(vsNameFullPath).Length));
                // The virtual-store copy is used only when it is strictly newer than the file at
                // the configured path.
                if (File.Exists(virtualName) && File.GetLastWriteTimeUtc(virtualName) > File.GetLastWriteTimeUtc(vsName))
                    vsName = virtualName;
                //Only update if its changed in the virtual store.
                if (!File.Exists(installPath) || File.GetLastWriteTimeUtc(vsName) > File.GetLastWriteTimeUtc(installPath)
                )
                {
                    // The existing install file is kept as fspro.lic.bak; an older backup is
                    // deleted first because File.Move will not overwrite.
                    if (File.Exists(installPath))
                    {
                        var backupName = Path.Combine(StoreRegistry.LocationOf<LicenseConfig>(), "fspro.lic.bak");

                        if (File.Exists(backupName)) File.Delete(backupName);

                        File.Move(installPath, backupName);
                    }

                    // The install file was moved away just before when it existed, so the copy
                    // does not meet an existing target.
                    File.Copy(vsName, installPath);
                }

                // Only reached when the paths differed, so the configuration is saved only when
                // the license was outside the install location.
                if(updateSetting)
                {
                    LicenseHelper.Config.Path = installPath;
                    StoreHelper.Save(LicenseHelper.Config);
                }
            }
        }

        /// <summary>
        /// Returns the configured path when set, else the Data\fspro.lic file under the program
        /// files location.
        /// </summary>
        private static string GetLicensePath()
        {
            return string.IsNullOrEmpty(LicenseHelper.Config.Path)
                ? StoreRegistry.ProgFilesFile("Data\\fspro.lic", null)
                : LicenseHelper.Config.Path;
        }

        /// <summary>
        /// Builds and configures a new protector for one operation; the caller owns it and must
        /// quit it, which the using blocks do through DisposableObject.
        /// </summary>
        private ILicenseProtector ReadSettings()
        {
            var secureReadKey = new SecureString();
            Array.ForEach(SecureData.ReadKey.ToCharArray(), c => secureReadKey.AppendChar(c));
            secureReadKey.MakeReadOnly();
            ILicenseProtector license = null;
            // Any exception while creating the 3.13 component is logged and the 3.12 component is
            // used instead; failure there propagates to the caller.
            try
            {
                license = new LicenseProtectorEXE313();
                LogHelper.Info("Succesfully using LP 3.13");
            }
            catch (Exception e)
            {
                LogHelper.Info("failed using LP 3.13, try 3.12");
                LogHelper.Error("fail exception:", e,true);
                license = new LicenseProtectorEXE312();
            }
            
            // Logging goes to a LicenceProtector location under the local Log folder, and only
            // when a logging choice was given.
            if(_licenseLogging.HasValue)license.SetLogging(_licenseLogging.Value,StoreRegistry.FolderOf(StoreLocation.Local, "Log") + @"LicenceProtector");
            license.SecurityLevel = Settings.SecurityLevel;

            // Language and translations are applied before the register settings and transfer
            // options, in the order the component is set up here.
            Translations.SetLanguageAndTranslations(license, Settings);
            license.CheckSysdateChanged = Settings.CheckSystemDateModified;
            license.SetRegisterSettings(Settings.Logo,
                Settings.AllowLicenseViewer, Settings.SerialIsActivationkey, Settings.ManufactureName,
                Settings.ProductName, Settings.OnlineActivationAllowed, Settings.EmailActivationAllowed,
                Settings.EmailForActivationRequest, Settings.EmailSubject, Settings.FaxActivationAllowed,
                Settings.FaxNumber, Settings.PhoneActivationAllowed, Settings.PhoneNumber, Settings.FaxMessage,
                Settings.DefaultRegistrationMode, Settings.OnlineOrderUrl, Settings.OnlineHelpUrl,
                Settings.BackGroundImagePath,
                Settings.WorkFlowType, Settings.ActivationDataOfCustomer, Settings.SupportContact,
                Settings.FullVersionTimeLimited);
            // Enables license transfer using the configured download unique id with an empty code.
            license.SetRegisterLicTransfer(true, LicenseHelper.Config.Download.UniqueID, string.Empty);
            license.SetEasyGoProperty("ActionAfterSuccess", string.Empty, "1");

            return license;
        }

        /// <summary>
        /// Prepares the file again and compares the module's stored value with "True" ignoring
        /// case, so null or any other text means not demo.
        /// </summary>
        private bool IsDemo(ILicenseProtector license, string moduleId = null)
        {
            moduleId = moduleId ?? MainModuleId;
            license.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);
            return string.Equals(license.GetVal(moduleId, "DMO"), bool.TrueString, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Prepares the file again and parses the stored value as an integer cast to
        /// ActivationStatus; non-numeric text throws a FormatException.
        /// </summary>
        private ActivationStatus WebActivationStatus(ILicenseProtector license, string moduleId = null)
        {
            moduleId = moduleId ?? MainModuleId;
            license.PrepareAdvanced(GetLicensePath(), SecureData.ReadKey);
            return (ActivationStatus)int.Parse(license.GetVal(moduleId, "WST"));
        }

        /// <summary>
        /// Always reports success; this provider keeps no session to renew.
        /// </summary>
        public bool RefreshSession()
        {
            return true;
        }

        public void ReleaseSession()
        {

        }

        private void LogLicense(ILicenseProtector license, string moduleId = null)
        {
            moduleId = moduleId ?? MainModuleId;
            // Posts only when the last successful log is more than 30 days old, for example logged
            // on the 1st, due again after the 31st.
            if( LicenseHelper.Config.LastLicenseLog.AddDays(30)< DateTime.Now)
            {
                var request = (HttpWebRequest)WebRequest.Create("https://licenselog.example/LicenseLog/");
                request.ContentType = "application/xml";
                request.Accept = "application/xml";
                request.Method = "POST";
                // The timeout is in milliseconds, so the request waits up to 10 seconds.
                request.Timeout = 10000;
                if (_proxyProvider != null)
                {
                    request.Proxy = _proxyProvider();
                }

                // Each field is read from the component for the given module, defaulting to the
                // main module.
                var licenseLog = new LicenseLog()
                {
                    ExpiresOn = license.ExpiredOn(moduleId),
                    Keys = license.GetVal(moduleId, "KYS"),
                    SerialNumber = license.GetVal(moduleId, "SNR"),
                    LastActivationDate = license.GetVal(moduleId, "LAM"),
                    NoOfDays = license.NoOfDays(moduleId),
                    RegisteredEmail = license.GetVal(moduleId, "REM"),
                    RegisteredCustomerName = license.GetVal(moduleId, "RNM"),

                };
                try
                {
                    SerializeHelper.StreamObjectAndClose(request.GetRequestStream(), licenseLog);
                    var response = request.GetResponse();
                    // The timestamp is saved only after a response arrives, so a failed post is
                    // retried on the next validation.
                    LicenseHelper.Config.LastLicenseLog = DateTime.Now;
                    StoreHelper.Save(LicenseHelper.Config);
                }
                catch (WebException ex)
                {
                    LogHelper.Error("Error in logging license", ex, true);
                }

            }
        }

        /// <summary>
        /// Always null; no session key exists for this provider.
        /// </summary>
        public string GetLicenseSessionKey()
        {
            return null;
        }

        /// <summary>
        /// Raised by CallHome when a failed check produces a non-empty message.
        /// </summary>
        public event OnlineCheckFailedHandler OnOnlineCheckFailed;
        public event EventHandler<LicenseInfoReceivedEventArgs> LicenseInfoReceived;

        /// <summary>
        /// Adapter that exposes the 3.12 COM interface as ILicenseProtector, forwarding each call
        /// and converting status values by numeric cast.
        /// </summary>
        private class LicenseProtectorEXE312 : ILicenseProtector
        {
            private global::LicProtector.ILicProtectorEXE312 native;

            /// <summary>
            /// Creates the COM object through its generated class directly.
            /// </summary>
            public LicenseProtectorEXE312()
            {
                native = new global::LicProtector.LicProtectorEXE312Class();
            }

            public bool CheckSysdateChanged
            {
                get { return native.CheckSysdateChanged; }
                set { native.CheckSysdateChanged = value; }
            }

            public bool ShowWAProgressPage
            {
                get { return native.ShowWAProgressPage; }
                set { native.ShowWAProgressPage = value; }
            }

            public bool ShowWAResultPage
            {
                get { return native.ShowWAResultPage; }
                set { native.ShowWAResultPage = value; }
            }

            public bool ShowWAStartPage
            {
                get { return native.ShowWAStartPage; }
                set { native.ShowWAStartPage = value; }
            }

            public int SecurityLevel
            {
                get { return native.SecurityLevel; }
                set { native.SecurityLevel = value; }
            }

            public int LicenceVerification
            {
                get { return native.LicenceVerification; }
                set { native.LicenceVerification = value; }
            }

            /// <summary>
            /// The cast keeps the underlying number, so both status enums must use the same values
            /// for each status.
            /// </summary>
            private LicenceProtectorStatus GetStatus(global::LicProtector.LPStatusEXE312 source)
            {
                return (LicenceProtectorStatus)source;
            }

            /// <summary>
            /// Reverse cast used when asking the component for the text of a status.
            /// </summary>
            private global::LicProtector.LPStatusEXE312 GetReverseStatus(LicenceProtectorStatus source)
            {
                return (global::LicProtector.LPStatusEXE312)source;
            }

            public LicenceProtectorStatus PrepareAdvanced(string FileName, string ReadKey)
            {
                return GetStatus(native.PrepareAdvanced(FileName, ReadKey));
            }

            public string GetSerial(string sModuleID)
            {
                return native.GetSerial(sModuleID);
            }

            public LicenceProtectorStatus Refresh()
            {
                return GetStatus(native.Refresh());
            }

            public LicenceProtectorStatus Quit()
            {
                return GetStatus(native.Quit());
            }

            public LicenceProtectorStatus SetEasyGoProperty(string sPropertyname, string sParameter, string sValue)
            {
                return GetStatus(native.SetEasyGoProperty(sPropertyname, sParameter, sValue));
            }

            public LicenceProtectorStatus SetLanguage(string sLanguage)
            {
                return GetStatus(native.SetLanguage(sLanguage));
            }

            public LicenceProtectorStatus SetRegisterLanguages(string sLanguages)
            {
                return GetStatus(native.SetRegisterLanguages(sLanguages));
            }

            public LicenceProtectorStatus SetCustomText(string sLanguage, int iIndex, string sText)
            {
                return GetStatus(native.SetCustomText(sLanguage, iIndex, sText));
            }

            public void SetLogging(bool bOn, string sPath)
            {
                native.SetLogging(bOn, sPath);
            }

            public LicenceProtectorStatus SetRegisterLicTransfer(bool bTransferLicence, string sLVSName, string sCode)
            {
                return GetStatus(native.SetRegisterLicTransfer(bTransferLicence, sLVSName, sCode));
            }

            public LicenceProtectorStatus SetRegisterSettings(string sImageFile, bool bLicViewerAllowed, bool bSerialIsKey,
                string sManufacturer, string sProductname, bool bRegisterOnline, bool bRegisterByEMail, string sEMailAddress,
                string sEMailSubject, bool bRegisterByFax, string sFaxnumber, bool bRegisterByPhone, string sPhonenumber,
                string sEMailFaxText, int iDefaultMethod, string sBuyURL, string sHelpURL, string sBackgroundImageFile,
                int iWorkflowType, int iActivationDataType, string sContactAddress, bool bFulltimeIsTimeLimited)
            {
                return GetStatus(native.SetRegisterSettings(sImageFile, bLicViewerAllowed, bSerialIsKey, sManufacturer,
                    sProductname, bRegisterOnline, bRegisterByEMail, sEMailAddress, sEMailSubject, bRegisterByFax, sFaxnumber,
                    bRegisterByPhone, sPhonenumber, sEMailFaxText, iDefaultMethod, sBuyURL, sHelpURL, sBackgroundImageFile,
                    iWorkflowType, iActivationDataType, sContactAddress, bFulltimeIsTimeLimited));
            }

            public LicenceProtectorStatus ShowLicViewer()
            {
                return GetStatus(native.ShowLicViewer());
            }

            public string GetErrorMessage(LicenceProtectorStatus lError)
            {
                return native.GetErrorMessage(GetReverseStatus(lError));
            }

            public string GetVal(string sModule, string sToken)
            {
                return native.GetVal(sModule, sToken);
            }

            public LicenceProtectorStatus ApplyActivationKey(string sKey)
            {
                return GetStatus(native.ApplyActivationKey(sKey));
            }

            public LicenceProtectorStatus WebRegisterExt(string sProjectname, string sModuleID, string sID, string sEMail,
                bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull)
            {
                return GetStatus(native.WebRegisterExt(sProjectname, sModuleID, sID, sEMail, bRequestLicData, sLVSName, sCode, bDownloadFull));
            }

            public LicenceProtectorStatus UploadLic(string sProjectname, string sModuleID, string sID, string sName,
                string sCode, bool bAllowCreateActivation)
            {
                return GetStatus(native.UploadLic(sProjectname, sModuleID, sID, sName, sCode, bAllowCreateActivation));
            }

            public LicenceProtectorStatus CheckModule(string sProjectname, string sModuleID, string sID, bool bForceCheck,
                bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull)
            {
                return GetStatus(native.CheckModule(sProjectname, sModuleID, sID, bForceCheck, bRequestLicData, sLVSName, sCode, bDownloadFull));
            }

            public string GetModuleList(bool bWithNames, bool bWithTypes)
            {
                return native.GetModuleList(bWithNames, bWithTypes);
            }

            public LicenceProtectorStatus DeactivateModule(string sProjectname, string sModuleID, string sID,
                bool bSendLicData, string sLVSName, string sCode)
            {
                return GetStatus(native.DeactivateModule(sProjectname, sModuleID, sID, bSendLicData, sLVSName, sCode));
            }

            public LicenceProtectorStatus TransferLicence(string sProjectname, string sModuleID, string sID)
            {
                return GetStatus(native.TransferLicence(sProjectname, sModuleID, sID));
            }

            public LicenceProtectorStatus Prepare(string FileName, string PSecKey)
            {
                return GetStatus(native.Prepare(FileName, PSecKey));
            }

            /// <summary>
            /// The ref tag is copied into a local before the native call.
            /// </summary>
            public LicenceProtectorStatus PrepareAndCheck(string FileName, string PSK, string ModuleID, string Username,
                bool UseWindowsUser, bool DoQuit, ref string ModuleTag)
            {
                var moduleTag = ModuleTag;
                return GetStatus(native.PrepareAndCheck(FileName, PSK, ModuleID, Username, UseWindowsUser, DoQuit, ref moduleTag));
            }

            public DateTime ExpiredOn(string sModule)
            {
                return native.ExpiredOn(sModule);
            }

            public int NoOfDays(string sModule)
            {
                return native.NoOfDays(sModule);
            }

            public int GetWebActivation(string sModule)
            {
                return native.GetWebActivation(sModule);
            }

            public string ModuleName(string sModule)
            {
                return native.ModuleName(sModule);
            }

            public string GetLPComputername()
            {
                return native.GetLPComputername();
            }

            public string GetLPWindowsUser()
            {
                return native.GetLPWindowsUser();
            }

            public LicenceProtectorStatus Validate(string sModule, string sUser, bool bUseWindowsUser)
            {
                return GetStatus(native.Validate(sModule, sUser, bUseWindowsUser));
            }
        }

        /// <summary>
        /// Adapter for the 3.13 COM interface with the same forwarding and cast rules as the 3.12
        /// adapter.
        /// </summary>
        private class LicenseProtectorEXE313 : ILicenseProtector
        {
            private global::LicProtector.ILicProtectorEXE313 native;

            /// <summary>
            /// Creates the component from its class id; when that class cannot be created an
            /// exception is thrown, which ReadSettings catches to fall back to 3.12.
            /// </summary>
            public LicenseProtectorEXE313()
            {
                native = (global::LicProtector.LicProtectorEXE313)Activator.CreateInstance(
                    Marshal.GetTypeFromCLSID(new Guid("AFD2E3DB-4E5D-47DA-967E-F289D1B2C488")));
            }

            public bool CheckSysdateChanged
            {
                get { return native.CheckSysdateChanged; }
                set { native.CheckSysdateChanged = value; }
            }

            public bool ShowWAProgressPage
            {
                get { return native.ShowWAProgressPage; }
                set { native.ShowWAProgressPage = value; }
            }

            public bool ShowWAResultPage
            {
                get { return native.ShowWAResultPage; }
                set { native.ShowWAResultPage = value; }
            }

            public bool ShowWAStartPage
            {
                get { return native.ShowWAStartPage; }
                set { native.ShowWAStartPage = value; }
            }

            public int SecurityLevel
            {
                get { return native.SecurityLevel; }
                set { native.SecurityLevel = value; }
            }

            public int LicenceVerification
            {
                get { return native.LicenceVerification; }
                set { native.LicenceVerification = value; }
            }

            /// <summary>
            /// Relies on the 3.13 status enum using the same numbers as LicenceProtectorStatus.
            /// </summary>
            private LicenceProtectorStatus GetStatus(global::LicProtector.LPStatusEXE313 source)
            {
                return (LicenceProtectorStatus)source;
            }

            private global::LicProtector.LPStatusEXE313 GetReverseStatus(LicenceProtectorStatus source)
            {
                return (global::LicProtector.LPStatusEXE313)source;
            }

            public LicenceProtectorStatus PrepareAdvanced(string FileName, string ReadKey)
            {
                return GetStatus(native.PrepareAdvanced(FileName, ReadKey));
            }

            public string GetSerial(string sModuleID)
            {
                return native.GetSerial(sModuleID);
            }

            public LicenceProtectorStatus Refresh()
            {
                return GetStatus(native.Refresh());
            }

            public LicenceProtectorStatus Quit()
            {
                return GetStatus(native.Quit());
            }

            public LicenceProtectorStatus SetEasyGoProperty(string sPropertyname, string sParameter, string sValue)
            {
                return GetStatus(native.SetEasyGoProperty(sPropertyname, sParameter, sValue));
            }

            public LicenceProtectorStatus SetLanguage(string sLanguage)
            {
                return GetStatus(native.SetLanguage(sLanguage));
            }

            public LicenceProtectorStatus SetRegisterLanguages(string sLanguages)
            {
                return GetStatus(native.SetRegisterLanguages(sLanguages));
            }

            public LicenceProtectorStatus SetCustomText(string sLanguage, int iIndex, string sText)
            {
                return GetStatus(native.SetCustomText(sLanguage, iIndex, sText));
            }

            public void SetLogging(bool bOn, string sPath)
            {
                native.SetLogging(bOn, sPath);
            }

            public LicenceProtectorStatus SetRegisterLicTransfer(bool bTransferLicence, string sLVSName, string sCode)
            {
                return GetStatus(native.SetRegisterLicTransfer(bTransferLicence, sLVSName, sCode));
            }

            public LicenceProtectorStatus SetRegisterSettings(string sImageFile, bool bLicViewerAllowed, bool bSerialIsKey,
                string sManufacturer, string sProductname, bool bRegisterOnline, bool bRegisterByEMail, string sEMailAddress,
                string sEMailSubject, bool bRegisterByFax, string sFaxnumber, bool bRegisterByPhone, string sPhonenumber,
                string sEMailFaxText, int iDefaultMethod, string sBuyURL, string sHelpURL, string sBackgroundImageFile,
                int iWorkflowType, int iActivationDataType, string sContactAddress, bool bFulltimeIsTimeLimited)
            {
                return GetStatus(native.SetRegisterSettings(sImageFile, bLicViewerAllowed, bSerialIsKey, sManufacturer,
                    sProductname, bRegisterOnline, bRegisterByEMail, sEMailAddress, sEMailSubject, bRegisterByFax, sFaxnumber,
                    bRegisterByPhone, sPhonenumber, sEMailFaxText, iDefaultMethod, sBuyURL, sHelpURL, sBackgroundImageFile,
                    iWorkflowType, iActivationDataType, sContactAddress, bFulltimeIsTimeLimited));
            }

            public LicenceProtectorStatus ShowLicViewer()
            {
                return GetStatus(native.ShowLicViewer());
            }

            public string GetErrorMessage(LicenceProtectorStatus lError)
            {
                return native.GetErrorMessage(GetReverseStatus(lError));
            }

            public string GetVal(string sModule, string sToken)
            {
                return native.GetVal(sModule, sToken);
            }

            public LicenceProtectorStatus ApplyActivationKey(string sKey)
            {
                return GetStatus(native.ApplyActivationKey(sKey));
            }

            public LicenceProtectorStatus WebRegisterExt(string sProjectname, string sModuleID, string sID, string sEMail,
                bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull)
            {
                return GetStatus(native.WebRegisterExt(sProjectname, sModuleID, sID, sEMail, bRequestLicData, sLVSName, sCode, bDownloadFull));
            }

            public LicenceProtectorStatus UploadLic(string sProjectname, string sModuleID, string sID, string sName,
                string sCode, bool bAllowCreateActivation)
            {
                return GetStatus(native.UploadLic(sProjectname, sModuleID, sID, sName, sCode, bAllowCreateActivation));
            }

            public LicenceProtectorStatus CheckModule(string sProjectname, string sModuleID, string sID, bool bForceCheck,
                bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull)
            {
                return GetStatus(native.CheckModule(sProjectname, sModuleID, sID, bForceCheck, bRequestLicData, sLVSName, sCode, bDownloadFull));
            }

            public string GetModuleList(bool bWithNames, bool bWithTypes)
            {
                return native.GetModuleList(bWithNames, bWithTypes);
            }

            public LicenceProtectorStatus DeactivateModule(string sProjectname, string sModuleID, string sID,
                bool bSendLicData, string sLVSName, string sCode)
            {
                return GetStatus(native.DeactivateModule(sProjectname, sModuleID, sID, bSendLicData, sLVSName, sCode));
            }

            public LicenceProtectorStatus TransferLicence(string sProjectname, string sModuleID, string sID)
            {
                return GetStatus(native.TransferLicence(sProjectname, sModuleID, sID));
            }

            public LicenceProtectorStatus Prepare(string FileName, string PSecKey)
            {
                return GetStatus(native.Prepare(FileName, PSecKey));
            }

            /// <summary>
            /// As in the 3.12 adapter, the tag is passed to the native call through a local copy.
            /// </summary>
            public LicenceProtectorStatus PrepareAndCheck(string FileName, string PSK, string ModuleID, string Username,
                bool UseWindowsUser, bool DoQuit, ref string ModuleTag)
            {
                var moduleTag = ModuleTag;
                return GetStatus(native.PrepareAndCheck(FileName, PSK, ModuleID, Username, UseWindowsUser, DoQuit, ref moduleTag));
            }

            public DateTime ExpiredOn(string sModule)
            {
                return native.ExpiredOn(sModule);
            }

            public int NoOfDays(string sModule)
            {
                return native.NoOfDays(sModule);
            }

            public int GetWebActivation(string sModule)
            {
                return native.GetWebActivation(sModule);
            }

            public string ModuleName(string sModule)
            {
                return native.ModuleName(sModule);
            }

            public string GetLPComputername()
            {
                return native.GetLPComputername();
            }

            public string GetLPWindowsUser()
            {
                return native.GetLPWindowsUser();
            }

            public LicenceProtectorStatus Validate(string sModule, string sUser, bool bUseWindowsUser)
            {
                return GetStatus(native.Validate(sModule, sUser, bUseWindowsUser));
            }
        }
    }
}

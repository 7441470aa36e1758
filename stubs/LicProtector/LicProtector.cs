// Stands in for the LicProtector COM licence component (versions 3.12 and 3.13) that
// TorlaRio.Licenses.LicProtector.LicProtectorWrapper drives. Written from those callers only, and
// it always refuses: it reads no licence file, holds no module, accepts no key and activates
// nothing, whatever it is given. Preparing a missing file answers lpNoLicFileAccess, any other file
// lpInvalidLicFile; PrepareAndCheck answers lpDoNotContinue; every check, activation, upload,
// deactivation or transfer answers lpInvalidLicence; every licence token reads as null. Settings
// and texts are taken and dropped, as there is no window to show them in. Status numbers are those
// of the wrapper's LicenceProtectorStatus.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace LicProtector
{
    public enum LPStatusEXE312
    {
        lpLicencePassed = 0,
        lpLicenceDemoMode = 0x1,
        lpLicFileNotRegistered = 0x2,
        lpModuleIsNo = 0x3,
        lpDoNotContinue = 0x4,
        lpLicenceExpired = 0x10,
        lpDemoLicenceExpired = 0x11,
        lpTooManyModuleUser = 0x20,
        lpUserIsDeactivated = 0x40,
        lpNoLicFileAccess = 0x80,
        lpNoRegistryAccess = 0x81,
        lpModuleNotFound = 0x100,
        lpKeyAlreadyUsed = 0x101,
        lpKeyNotReadable = 0x102,
        lpInvalidLicence = 0x200,
        lpInvalidInstCode = 0x400,
        lpInvalidLicFile = 0x800,
        lpWebserviceError = 0xBB9,
        lpNoUser = 0x1000,
        lpNoItem = 0x1001,
        lpEntryNotFound = 0x1002,
        lpInvalidType = 0x1003,
        lpModuleExists = 0x1004,
        lpInvalidParameter = 0x1005,
        lpInsufficientLicence = 0x1006,
        lpUserCancel = 0x1388,
        lpUnsupportedVersion = 0x2000,
        lpUnknownLanguage = 0x2001,
        lpNotImplemented = 0x2002,
        lpSysdateChanged = 0x3FFE,
        lpLicTampered = 0x3FFF,
        lpUnhandledError = 0x4000
    }

    public enum LPStatusEXE313
    {
        lpLicencePassed = 0,
        lpLicenceDemoMode = 0x1,
        lpLicFileNotRegistered = 0x2,
        lpModuleIsNo = 0x3,
        lpDoNotContinue = 0x4,
        lpLicenceExpired = 0x10,
        lpDemoLicenceExpired = 0x11,
        lpTooManyModuleUser = 0x20,
        lpUserIsDeactivated = 0x40,
        lpNoLicFileAccess = 0x80,
        lpNoRegistryAccess = 0x81,
        lpModuleNotFound = 0x100,
        lpKeyAlreadyUsed = 0x101,
        lpKeyNotReadable = 0x102,
        lpInvalidLicence = 0x200,
        lpInvalidInstCode = 0x400,
        lpInvalidLicFile = 0x800,
        lpWebserviceError = 0xBB9,
        lpNoUser = 0x1000,
        lpNoItem = 0x1001,
        lpEntryNotFound = 0x1002,
        lpInvalidType = 0x1003,
        lpModuleExists = 0x1004,
        lpInvalidParameter = 0x1005,
        lpInsufficientLicence = 0x1006,
        lpUserCancel = 0x1388,
        lpUnsupportedVersion = 0x2000,
        lpUnknownLanguage = 0x2001,
        lpNotImplemented = 0x2002,
        lpSysdateChanged = 0x3FFE,
        lpLicTampered = 0x3FFF,
        lpUnhandledError = 0x4000
    }

    /// <summary>The members of the component that the wrapper calls, with the status type TStatus.</summary>
    public interface ILicProtector<TStatus>
    {
        bool ShowWAStartPage { get; set; }
        bool ShowWAProgressPage { get; set; }
        bool ShowWAResultPage { get; set; }
        bool CheckSysdateChanged { get; set; }
        int SecurityLevel { get; set; }
        int LicenceVerification { get; set; }
        TStatus Refresh();
        TStatus Quit();
        string GetSerial(string sModuleID);
        TStatus SetEasyGoProperty(string sPropertyname, string sParameter, string sValue);
        TStatus SetLanguage(string sLanguage);
        TStatus SetRegisterLanguages(string sLanguages);
        TStatus SetCustomText(string sLanguage, int iIndex, string sText);
        void SetLogging(bool bOn, string sPath);
        TStatus SetRegisterLicTransfer(bool bTransferLicence, string sLVSName, string sCode);
        TStatus SetRegisterSettings(string sImageFile, bool bLicViewerAllowed, bool bSerialIsKey, string sManufacturer, string sProductname, bool bRegisterOnline, bool bRegisterByEMail, string sEMailAddress, string sEMailSubject, bool bRegisterByFax, string sFaxnumber, bool bRegisterByPhone, string sPhonenumber, string sEMailFaxText, int iDefaultMethod, string sBuyURL, string sHelpURL, string sBackgroundImageFile, int iWorkflowType, int iActivationDataType, string sContactAddress, bool bFulltimeIsTimeLimited);
        TStatus ShowLicViewer();
        string GetErrorMessage(TStatus lError);
        string GetVal(string sModule, string sToken);
        TStatus ApplyActivationKey(string sKey);
        TStatus WebRegisterExt(string sProjectname, string sModuleID, string sID, string sEMail, bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull);
        TStatus UploadLic(string sProjectname, string sModuleID, string sID, string sName, string sCode, bool bAllowCreateActivation);
        TStatus CheckModule(string sProjectname, string sModuleID, string sID, bool bForceCheck, bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull);
        string GetModuleList(bool bWithNames, bool bWithTypes);
        TStatus DeactivateModule(string sProjectname, string sModuleID, string sID, bool bSendLicData, string sLVSName, string sCode);
        TStatus TransferLicence(string sProjectname, string sModuleID, string sID);
        TStatus Prepare(string FileName, string PSecKey);
        TStatus PrepareAdvanced(string FileName, string ReadKey);
        TStatus PrepareAndCheck(string FileName, string PSK, string ModuleID, string Username, bool UseWindowsUser, bool DoQuit, ref string ModuleTag);
        DateTime ExpiredOn(string sModule);
        int NoOfDays(string sModule);
        int GetWebActivation(string sModule);
        string ModuleName(string sModule);
        string GetLPComputername();
        string GetLPWindowsUser();
        TStatus Validate(string sModule, string sUser, bool bUseWindowsUser);
    }

    public interface ILicProtectorEXE312 : ILicProtector<LPStatusEXE312>
    {
        string GetConfig(string sKey);
    }

    public interface ILicProtectorEXE313 : ILicProtector<LPStatusEXE313>
    {
    }

    public interface LicProtectorEXE312 : ILicProtectorEXE312
    {
    }

    public interface LicProtectorEXE313 : ILicProtectorEXE313
    {
    }

    /// <summary>The component itself, shared by both versions; TStatus is the version's status enum.</summary>
    public abstract class LicProtectorComponent<TStatus> : ILicProtector<TStatus> where TStatus : struct, Enum
    {
        public bool ShowWAStartPage { get; set; } = true;
        public bool ShowWAProgressPage { get; set; } = true;
        public bool ShowWAResultPage { get; set; } = true;
        public bool CheckSysdateChanged { get; set; }
        public int SecurityLevel { get; set; }
        public int LicenceVerification { get; set; }

        static TStatus Status(string name) => (TStatus)Enum.Parse(typeof(TStatus), name);
        static TStatus Done => Status("lpLicencePassed");
        static TStatus Refused => Status("lpInvalidLicence");

        public TStatus Refresh() => Done;
        public TStatus Quit() => Done;
        public TStatus SetLanguage(string sLanguage) => Done;
        public TStatus SetRegisterLanguages(string sLanguages) => Done;
        public TStatus SetCustomText(string sLanguage, int iIndex, string sText) => Done;
        public TStatus SetEasyGoProperty(string sPropertyname, string sParameter, string sValue) => Done;
        public void SetLogging(bool bOn, string sPath) { }
        public TStatus SetRegisterLicTransfer(bool bTransferLicence, string sLVSName, string sCode) => Done;
        public TStatus SetRegisterSettings(string sImageFile, bool bLicViewerAllowed, bool bSerialIsKey, string sManufacturer, string sProductname, bool bRegisterOnline, bool bRegisterByEMail, string sEMailAddress, string sEMailSubject, bool bRegisterByFax, string sFaxnumber, bool bRegisterByPhone, string sPhonenumber, string sEMailFaxText, int iDefaultMethod, string sBuyURL, string sHelpURL, string sBackgroundImageFile, int iWorkflowType, int iActivationDataType, string sContactAddress, bool bFulltimeIsTimeLimited) => Done;

        /// <summary>There is no viewer to show.</summary>
        public TStatus ShowLicViewer() => Status("lpNotImplemented");

        /// <summary>The status name in words: lpDoNotContinue reads "Do Not Continue".</summary>
        public string GetErrorMessage(TStatus lError) => Regex.Replace(lError.ToString().Substring(2), "(?<=[a-z])(?=[A-Z])", " ");

        public TStatus Prepare(string FileName, string PSecKey) => PrepareAdvanced(FileName, PSecKey);
        public TStatus PrepareAdvanced(string FileName, string ReadKey) => Status(File.Exists(FileName) ? "lpInvalidLicFile" : "lpNoLicFileAccess");
        public TStatus PrepareAndCheck(string FileName, string PSK, string ModuleID, string Username, bool UseWindowsUser, bool DoQuit, ref string ModuleTag) => Status("lpDoNotContinue");

        public TStatus Validate(string sModule, string sUser, bool bUseWindowsUser) => Refused;
        public TStatus CheckModule(string sProjectname, string sModuleID, string sID, bool bForceCheck, bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull) => Refused;
        public TStatus ApplyActivationKey(string sKey) => Refused;
        public TStatus WebRegisterExt(string sProjectname, string sModuleID, string sID, string sEMail, bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull) => Refused;
        public TStatus UploadLic(string sProjectname, string sModuleID, string sID, string sName, string sCode, bool bAllowCreateActivation) => Refused;
        public TStatus DeactivateModule(string sProjectname, string sModuleID, string sID, bool bSendLicData, string sLVSName, string sCode) => Refused;
        public TStatus TransferLicence(string sProjectname, string sModuleID, string sID) => Refused;

        public string GetModuleList(bool bWithNames, bool bWithTypes) => string.Empty;
        public string GetVal(string sModule, string sToken) => null;
        public string GetSerial(string sModuleID) => null;
        public string ModuleName(string sModule) => null;
        public DateTime ExpiredOn(string sModule) => DateTime.MinValue;
        public int NoOfDays(string sModule) => 0;
        public int GetWebActivation(string sModule) => 0;

        public string GetLPComputername() => Environment.MachineName;
        public string GetLPWindowsUser() => Environment.UserName;
    }

    public class LicProtectorEXE312Class : LicProtectorComponent<LPStatusEXE312>, LicProtectorEXE312
    {
        /// <summary>No licence file is read, so no configuration entry is known.</summary>
        public string GetConfig(string sKey) => null;
    }

    /// <summary>The class behind the 3.13 CLSID that the wrapper creates first.</summary>
    [ComVisible(true), Guid("AFD2E3DB-4E5D-47DA-967E-F289D1B2C488")]
    public class LicProtectorEXE313Class : LicProtectorComponent<LPStatusEXE313>, LicProtectorEXE313
    {
    }
}

/*
 * Declares the contract for a licence component and the status codes it reports. Most methods
 * return a LicenceProtectorStatus. The others return strings, dates or numbers, SetLogging returns
 * nothing, and GetErrorMessage turns a status back into text. WebRegisterExt, UploadLic,
 * CheckModule, DeactivateModule and TransferLicence all start with sProjectname, sModuleID and sID
 * in that order. The Prepare methods take a file name plus a key. ActivationStatus is a separate
 * four-state enum.
 */
using System;

namespace TorlaRio.Licenses.LicProtector
{
	public interface ILicenseProtector
	{
		bool ShowWAStartPage { get; set; }
		bool ShowWAProgressPage { get; set; }
		bool ShowWAResultPage { get; set; }

		bool CheckSysdateChanged { get; set; }
		LicenceProtectorStatus Refresh();
		LicenceProtectorStatus Quit();
		int SecurityLevel { get; set; }
		int LicenceVerification { get; set; }
		string GetSerial(string sModuleID);

		LicenceProtectorStatus SetEasyGoProperty(string sPropertyname, string sParameter, string sValue);
		LicenceProtectorStatus SetLanguage(string sLanguage);
		LicenceProtectorStatus SetRegisterLanguages(string sLanguages);

		LicenceProtectorStatus SetCustomText(string sLanguage, int iIndex, string sText);
		void SetLogging(bool bOn, string sPath);
		LicenceProtectorStatus SetRegisterLicTransfer(bool bTransferLicence, string sLVSName, string sCode);
		/// <summary>
		/// Every setting here is positional, and many neighbours share a type (bool next to bool,
		/// string next to string). A call with swapped arguments still compiles, so match each
		/// argument to its parameter name when editing.
		/// </summary>
		LicenceProtectorStatus SetRegisterSettings(string sImageFile, bool bLicViewerAllowed, bool bSerialIsKey, string sManufacturer, string sProductname, bool bRegisterOnline, bool bRegisterByEMail, string sEMailAddress, string sEMailSubject, bool bRegisterByFax, string sFaxnumber, bool bRegisterByPhone, string sPhonenumber, string sEMailFaxText, int iDefaultMethod, string sBuyURL, string sHelpURL, string sBackgroundImageFile, int iWorkflowType, int iActivationDataType, string sContactAddress, bool bFulltimeIsTimeLimited);
		LicenceProtectorStatus ShowLicViewer();
		/// <summary>
		/// Accepts any LicenceProtectorStatus value, including lpLicencePassed, so callers can turn
		/// whatever status they hold into text.
		/// </summary>
		string GetErrorMessage(LicenceProtectorStatus lError);

		string GetVal(string sModule, string sToken);
		LicenceProtectorStatus ApplyActivationKey(string sKey);
		LicenceProtectorStatus WebRegisterExt(string sProjectname, string sModuleID, string sID, string sEMail, bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull);
		LicenceProtectorStatus UploadLic(string sProjectname, string sModuleID, string sID, string sName, string sCode, bool bAllowCreateActivation);
		LicenceProtectorStatus CheckModule(string sProjectname, string sModuleID, string sID, bool bForceCheck, bool bRequestLicData, string sLVSName, string sCode, bool bDownloadFull);
		string GetModuleList(bool bWithNames, bool bWithTypes);
		LicenceProtectorStatus DeactivateModule(string sProjectname, string sModuleID, string sID, bool bSendLicData, string sLVSName, string sCode);
		LicenceProtectorStatus TransferLicence(string sProjectname, string sModuleID, string sID);

		LicenceProtectorStatus Prepare(string FileName, string PSecKey);
		LicenceProtectorStatus PrepareAdvanced(string FileName, string ReadKey);
		/// <summary>
		/// ModuleTag is passed by ref, so an implementation can both read the caller's value and
		/// replace it. Callers must pass an assignable variable, not a literal.
		/// </summary>
		LicenceProtectorStatus PrepareAndCheck(string FileName, string PSK, string ModuleID, string Username, bool UseWindowsUser, bool DoQuit, ref string ModuleTag);
		DateTime ExpiredOn(string sModule);
		int NoOfDays(string sModule);
		int GetWebActivation(string sModule);
		string ModuleName(string sModule);
		string GetLPComputername();
		string GetLPWindowsUser();
		LicenceProtectorStatus Validate(string sModule, string sUser, bool bUseWindowsUser);
	}

	/// <summary>
	/// The values are explicit and not sequential. lpLicencePassed is 0, so
	/// default(LicenceProtectorStatus) and an uninitialised field both read as passed.
	/// </summary>
	public enum LicenceProtectorStatus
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

	/// <summary>
	/// None is the first member and therefore 0, which makes it the default value of an unset
	/// ActivationStatus field.
	/// </summary>
	public enum ActivationStatus
	{
		None,
		Required,
		Done,
		Unchanged
	}
}

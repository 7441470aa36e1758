namespace TorlaRio.Licenses.LicProtector
{
	/// <summary>
	/// How the licence component is set up: languages, images and the activation ways it offers.
	/// Default is the one shared instance the wrapper uses unless it is handed another.
	/// </summary>
	public class LicenseSettings
	{
		public static LicenseSettings Default { get; } = new LicenseSettings();

		/// <summary>
		/// Language "2" (English) is the only one the wrapper's translations support.
		/// </summary>
		public string AllowedLanguages { get; set; } = "2";
		public string DefaultLanguage { get; set; } = "2";
		/// <summary>
		/// Left empty, the wrapper fills in license.jpg and license-bg.jpg from the program folder.
		/// </summary>
		public string Logo { get; set; }
		public string BackGroundImagePath { get; set; }
		public int SecurityLevel { get; set; }
		public bool CheckSystemDateModified { get; set; } = true;
		public bool AllowLicenseViewer { get; set; } = true;
		public bool SerialIsActivationkey { get; set; } = true;
		public string ManufactureName { get; set; } = "TorlaRio";
		public string ProductName { get; set; } = "FS Pro";
		public bool OnlineActivationAllowed { get; set; } = true;
		public bool EmailActivationAllowed { get; set; }
		public string EmailForActivationRequest { get; set; } = string.Empty;
		public string EmailSubject { get; set; } = string.Empty;
		public bool FaxActivationAllowed { get; set; }
		public string FaxNumber { get; set; } = string.Empty;
		public bool PhoneActivationAllowed { get; set; }
		public string PhoneNumber { get; set; } = string.Empty;
		public string FaxMessage { get; set; } = string.Empty;
		public int DefaultRegistrationMode { get; set; }
		public string OnlineOrderUrl { get; set; } = string.Empty;
		public string OnlineHelpUrl { get; set; } = string.Empty;
		public int WorkFlowType { get; set; }
		public int ActivationDataOfCustomer { get; set; }
		public string SupportContact { get; set; } = "help@vendor.example";
		public bool FullVersionTimeLimited { get; set; }
	}
}

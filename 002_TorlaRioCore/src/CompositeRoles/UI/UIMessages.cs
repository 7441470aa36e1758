using TorlaRio.Core.I18n;

namespace TorlaRio.Core.CompositeRoles.UI
{
	/// <summary>
	/// The cloud licence dialogs, each registered for translation when the class is first used. The
	/// texts are those of the matching TorlaRio.Licenses messages.
	/// </summary>
	public static class UIMessages
	{
		/// <summary>
		/// Each message's translation key is this prefix plus its name, e.g.
		/// "DialogMessages.Core.License.LoginFailed".
		/// </summary>
		private const string KeyPrefix = "DialogMessages.Core.License.";

		private static DialogMsg Create(string name, string text, DialogMsg.ButtonType btn, DialogMsg.IconType icon)
		{
			return TranslationHelper.AddConstant(new DialogMsg(KeyPrefix + name, text, "FS Pro", btn, icon));
		}

		public static readonly DialogMsg NoLicenseAvailable = Create("NoLicenseAvailable", "No license availabe, if you have purchased a licences it may not be linked to your email. Please login to the FS Pro Console to assign it or contact support at *help@vendor.example*", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
		public static readonly DialogMsg LoginFailed = Create("LoginFailed", "Oops! Seems like you used the wrong username or password. Please retry or contact us at *help@vendor.example* if this problem persists.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
		public static readonly DialogMsg MaximumNumberOfSystemsReached = Create("MaximumNumberOfSystemsReached", "The maximum number of systems has been reached. (*https://support.vendor.example/hc/en-us/articles/202957752-I-have-an-FS-Pro-2013-License-How-many-computers-can-I-use-it-on-*)", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
		public static readonly DialogMsg ConnectionError = Create("ConnectionError", "Connection to license server cannot be established. Please check your Firewall (*http://support.vendor.example/hc/en-us/articles/115003489449-How-do-I-open-the-firewall-to-activate-FS-Pro-2020-*) settings or contact your system administrator.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Error);
		public static readonly DialogMsg ConnectionFailed = Create("ConnectionFailed", "A connection to the FS Pro License Manager could not be established, please check your proxy settings are correct.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Error);
		public static readonly DialogMsg UnknownError = Create("UnknownError", "An unknown error has occurred, please contact your administrator or support at *help@vendor.example*.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Error);
		/// <summary>
		/// A Yes/No question: the caller asks for a trial only on Yes.
		/// </summary>
		public static readonly DialogMsg RequestTrial = Create("RequestTrial", "No license is linked to this account. Do you want to start a trial?", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Question);
	}
}

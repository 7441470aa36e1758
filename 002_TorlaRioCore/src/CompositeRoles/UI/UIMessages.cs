using TorlaRio.Core.I18n;

namespace TorlaRio.Core.CompositeRoles.UI
{
	/// <summary>
	/// The cloud licence dialogs, each registered for translation when the class is first used.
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

		public static readonly DialogMsg NoLicenseAvailable = Create("NoLicenseAvailable", "No license is available for this account.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Warning);
		public static readonly DialogMsg LoginFailed = Create("LoginFailed", "The login failed: wrong username or password.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Warning);
		public static readonly DialogMsg MaximumNumberOfSystemsReached = Create("MaximumNumberOfSystemsReached", "The maximum number of systems for this license has been reached.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Warning);
		public static readonly DialogMsg ConnectionError = Create("ConnectionError", "Connection to the license server cannot be established. Please check your firewall settings.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Error);
		public static readonly DialogMsg ConnectionFailed = Create("ConnectionFailed", "A connection to the license server could not be established, please check your proxy settings.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Error);
		public static readonly DialogMsg UnknownError = Create("UnknownError", "An unknown error has occurred while checking the license.", DialogMsg.ButtonType.OK, DialogMsg.IconType.Error);
		/// <summary>
		/// A Yes/No question: the caller asks for a trial only on Yes.
		/// </summary>
		public static readonly DialogMsg RequestTrial = Create("RequestTrial", "No license is linked to this account. Do you want to start a trial?", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Question);
	}
}

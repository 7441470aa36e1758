/*
 * Holds the FS Pro dialog messages as static fields, each built once when the class is first used.
 * Create adds the "DialogMessages.FSPro." prefix to the short name to form the key. It passes the
 * default English text, caption, buttons and icon to a new DialogMsg, registers it through
 * TranslationHelper.AddConstant, and stores whatever that call returns. Placeholders such as {0}
 * and {1} are left for the code that shows the dialog to fill. Questions use YesNo buttons with
 * the Question icon, and warnings use OK with the Exclamation icon.
 */
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro
{
	public static class FSProMessages
	{
		/// <summary>
		/// Being a const, the prefix is a compile-time value, so the static field initializers
		/// below can use it whatever their order.
		/// </summary>
		private const string KeyPrefix = "DialogMessages.FSPro.";

		/// <summary>
		/// Every message key is KeyPrefix plus name, so "ImportInvalid" becomes
		/// "DialogMessages.FSPro.ImportInvalid"; two fields given the same name would share one
		/// key.
		/// </summary>
		private static DialogMsg Create(string name, string text, string caption
			,DialogMsg.ButtonType btn, DialogMsg.IconType icon)
		{
			return TranslationHelper.AddConstant(new DialogMsg(KeyPrefix + name, text, caption, 
				btn, icon));
		}

		public static readonly DialogMsg BuiltInStyleNameExists = Create("BuiltInStyleNameExists", 
			"The Style name '{0}' already exists (Builtin). Please delete after word is opened.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
		
		/// <summary>
		/// {0} takes the settings file name; the answer is Yes or No.
		/// </summary>
		public static readonly DialogMsg ImportSetExists = Create("ImportSetExists", 
			"The FS Pro Settings file '{0}' already exists. Do you want to replace it?",
			"FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Question);

		public static readonly DialogMsg ImportInvalid = Create("ImportInvalid", 
			"The file '{0}' is not a valid FS Pro Settings file.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		/// <summary>
		/// {0} is the current default style set and {1} the one from the imported file, in that
		/// order.
		/// </summary>
		public static readonly DialogMsg ReplaceFontset = Create("ReplaceFontset", 
			"Replace the current default style set '{0}' with '{1}' from the FS Pro Settings file being imported?",
			"FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Question);
		
		public static readonly DialogMsg ShortcutNotRegistered = Create("ShortcutNotRegistered",
			"Shortcut key {0} not registered.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		public static readonly DialogMsg StyleNotUsable = Create("StyleNotUsable",
			"The style {0} is not allowed at the current cursor position.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		public static readonly DialogMsg ContinueTableFromThirdRow = Create("ContinueTableFromThirdRow",
			"Your cursor must be at least in the third row of your table to continue.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		public static readonly DialogMsg TOCNotContinued = Create("TOCNotContinued",
			"You cannot continue a Table of Contents automatically in FS Pro.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		public static readonly DialogMsg LicenseCouldNotBeRefreshed = Create("LicenseCouldNotBeRefreshed",
			"Your license could not be refreshed. Pleasy retry by re-attaching the document or restarting Word.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		/// <summary>
		/// The only message here whose caption is "FS Pro Cloud" instead of "FS Pro".
		/// </summary>
		public static readonly DialogMsg ReplacePublishedDocument = Create("ReplacePublishedDocument",
			"The published document exists, do you want to replace it?",
			"FS Pro Cloud", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Question);
		
		public static readonly DialogMsg CloudServerNotAvailable = Create("CloudServerNotAvailable",
			"The Cloud server is not available. Please retry and contact your support if the problem persists.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
		
		public static readonly DialogMsg NoPublicationName = Create("NoPublicationName",
			"Please specify a publication name, this should be a unique name.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		public static readonly DialogMsg NoTemplateSelected = Create("NoTemplateSelected",
			"Please select a template for your publication.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		public static readonly DialogMsg NoPublishPassword = Create("NoPublishPassword",
			"Password protection is requested but no password is given.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		public static readonly DialogMsg PublicationErrorOccurred = Create("PublicationErrorOccurred",
			"A publication error occurred, please retry later and contact your support if the problem persists.",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);

		/// <summary>
		/// {0} receives the disallowed characters as one string, placed after the colon.
		/// </summary>
		public static readonly DialogMsg PublicationNameWrongCharacters = Create("PublicationNameWrongCharacters",
			"Publication name cannot contain characters: {0}",
			"FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
	}
}

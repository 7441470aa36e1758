/*
 * Holds general FS Pro application texts as AppMessage constants. Each key is "Messages.FSPro."
 * plus the name, registered through TranslationHelper.AddConstant.
 */
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro
{
	public static class Messages
	{
		private const string KeyPrefix = "Messages.FSPro.";

		private static AppMessage Create(string name, string text)
		{
			return TranslationHelper.AddConstant(new AppMessage(KeyPrefix + name, text));
		}

		/// <summary>
		/// The ribbon and about texts come in several variants (2013, 2020, assisted mode); these
		/// fields only define them.
		/// </summary>
		public static readonly AppMessage RibbonLabel = Create("RibbonLabel", "FS Pro 2013");

		public static readonly AppMessage RibbonLabel2020 = Create("RibbonLabel2020", "FS Pro");

		public static readonly AppMessage RibbonLabelAssistedMode = Create("RibbonLabelAssistedMode", "FS Pro 2013 (Assisted Mode)");

		public static readonly AppMessage AboutMessage = Create("AboutMessage", "FS Pro 2013 for Word 2007, 2010, and 2013");

		public static readonly AppMessage AboutMessage2020 = Create("AboutMessage2020", "FS Pro 2020 for Word 2010, 2013 and 2016");

		/// <summary>
		/// {0} receives what the InfoType was wrongly associated with.
		/// </summary>
		public static readonly AppMessage WrongInfoTypeAssociation = Create("WrongInfoTypeAssociation", "InfoType wrongly associated with {0}");

		public static readonly AppMessage UninstallWarningMessage = Create("UninstallWarningMessage", "Please deactivate FS Pro 2013 before uninstalling the application by clicking Help > Transfer in the FS Pro 2013 ribbon. You can then activate FS Pro again on this or another PC");
	}
}

using TorlaRio.Core.I18n;

namespace TorlaRio.Core
{
	/// <summary>
	/// Texts of this library that appear in the UI.
	/// </summary>
	public class CoreTranslations : Translation
	{
		public static readonly Translation AllFiles = Translation.Create("AllFiles", "All Files");
		public static readonly Translation AllImages = Translation.Create("AllImages", "All Images");
		public static readonly Translation AllZips = Translation.Create("AllZips", "All Zip Files");
	}
}

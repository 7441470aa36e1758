/*
 * Holds the validation error texts as AppMessage constants keyed "Messages.Validations." plus the
 * name and registered through TranslationHelper.AddConstant.
 */
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.Validations
{
	public class Messages
	{
		private const string KeyPrefix = "Messages.Validations.";

		private static AppMessage Create(string name, string text)
		{
			return TranslationHelper.AddConstant(new AppMessage(KeyPrefix + name, text));
		}

		public static readonly AppMessage UnknownStyle = Create("UnknownStyle", "Style '{0}' is not known.");
		/// <summary>
		/// In both this message and the next, {0} is the style and {1} a place such as the text
		/// from Context.GetFriendlyName.
		/// </summary>
		public static readonly AppMessage UnexpectedElement = Create("UnexpectedElement", "Style '{0}' not expected in {1}.");
		public static readonly AppMessage ImproperlyPlacedStyle = Create("ImproperlyPlacedStyle", "Style '{0}' is not valid in {1}.");
		public static readonly AppMessage MapShouldHaveAtLeastOneBlock = Create("MapShouldHaveAtLeastOneBlock", "Map should have at least one block.");
		/// <summary>
		/// MapShouldHaveAtLeastOneBlock, BlockLineAfterMapTitleNotPresent and NoMultipleBlockLines
		/// take no arguments.
		/// </summary>
		public static readonly AppMessage BlockLineAfterMapTitleNotPresent = Create("BlockLineAfterMapTitleNotPresent", "A Map Title must always be followed by a Block Line");
		/// <summary>
		/// {0} is the style name and {1} the element where it was found.
		/// </summary>
		public static readonly AppMessage AftStyleMisplaced = Create("AftStyleMisplaced", "Style '{0}' is misplaced at {1}.");
		public static readonly AppMessage NoMultipleBlockLines = Create("NoMultipleBlockLines", "A Block should not have multiple block lines");
	}
}

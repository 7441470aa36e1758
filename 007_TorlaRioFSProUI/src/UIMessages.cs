/*
 * Holds the dialog messages for the FS Pro UI as static read-only DialogMsg fields. Each field is
 * built by Create, which prefixes a key, builds the message and registers it through
 * TranslationHelper.AddConstant. The field then stores whatever AddConstant returns. All of them
 * are created in declaration order when the class is first used, so touching any member registers
 * every message. Every message uses the caption "FS Pro".
 */
#region Using directives

using TorlaRio.Core.I18n;

#endregion

namespace TorlaRio.FSPro.UI
{
	public static class UIMessages
    {
        /// <summary>
        /// Namespaces every key, so the name "NoStyleSet" becomes
        /// "DialogMessages.FSPro.UI.NoStyleSet".
        /// </summary>
        private const string KeyPrefix = "DialogMessages.FSPro.UI.";

        /// <summary>
        /// The name is only a key suffix, so two messages given the same name would get the same
        /// key. Each name here matches its field name.
        /// </summary>
        private static DialogMsg Create(string name, string text, string caption, DialogMsg.ButtonType btn, DialogMsg.IconType icon)
        {
            return TranslationHelper.AddConstant(new DialogMsg(KeyPrefix + name, text, caption, btn, icon));
        }

        /// <summary>
        /// The text argument is the English wording handed to DialogMsg; the key, not the text,
        /// identifies the message.
        /// </summary>
        public static readonly DialogMsg NoStyleSet = Create("NoStyleSet", "Select a styleset first", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg NoPrototypeStyleSet = Create("NoPrototypeStyleSet", "Select a prototype styleset first", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg NoLocation = Create("NoLocation", "Please select a location first", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg NoFile = Create("NoFile", "Please select a file first", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg NoItems = Create("NoItems", "Please select one or more items first", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg NoNameAndFolder = Create("NoNameAndFolder", "Name and Folder must be set", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg NoName = Create("NoName", "A name must be set", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg NoRoot = Create("NoRoot", "The path must start from a root", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg PathHasInvalidChars = Create("PathHasInvalidChars", "The path has invalid characters", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg BuiltInStyleName = Create("BuiltInStyleName", "Choose name as you have provided the Builtin style name which already exist", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg StyleNameExists = Create("StyleNameExists", "A style with this name already exists", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg CannotFunctionInEmbeddedMode = Create("CannotFunctionInEmbeddedMode", "Microsoft Word is open in embedded mode. This can cause issues in FS Pro 2013. Please close all Office applications, Windows Explorer and Internet Explorer and open Word from the Start menu.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        /// <summary>
        /// The text has three placeholders, {0}, {1} and {2}, for the lower bound, the upper bound
        /// and the unit, so callers must format it with all three values in that order.
        /// </summary>
        public static readonly DialogMsg BlockWidthValueNotInRange = Create("BlockWidthValueNotInRange", "Value of Block Label Width should be between {0} and {1} {2}", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        /// <summary>
        /// The only message asking a Yes/No question with a question icon; the others are OK-only
        /// warnings with an exclamation icon.
        /// </summary>
        public static readonly DialogMsg PublishTargetExists = Create("PublishTargetExists", "The publishing target exists, do you want to continue?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Question);
        public static readonly DialogMsg StyleSetNameExists = Create("StyleSetNameExists", "A Style Set with this name already exists", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg CustomPropertyNameExists = Create("CustomPropertyNameExists", "A Custom Property with this name already exists", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg CustomPropertyNameHasInvalidChars = Create("CustomPropertyNameHasInvalidChars", "The Custom Property name has invalid characters, only alfanumeric is allowed", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg CannotDeleteCustomProperty = Create("CannotDeleteCustomProperty", "The Custom Property is used in the document and cannot be deleted", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
        public static readonly DialogMsg WrongPageNumber = Create("WrongPageNumber", "Wrong page number", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
    }
}

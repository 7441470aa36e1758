/*
 * Wraps a text that is either looked up by key or taken literally. Literal builds a keyless
 * instance. Caption and Create build keys under "DialogMessages.Captions." and "TextLiterals." and
 * pass that key and the given text to TranslationHelper.GetTranslation, whose result becomes Text.
 * Create also hands the new instance to TranslationHelper.AddConstant and returns its result.
 */
namespace TorlaRio.Core.I18n
{
    public class Translation : ITranslatable
    {
        private string key;

        Translation(string key, string text)
        {
            this.key = key;
            this.Text = TranslationHelper.GetTranslation(key, text);
        }
        /// <summary>
        /// Leaves key null, so ITranslatable.Key reports null for literals.
        /// </summary>
        Translation(string text)
        {
            this.Text = text;
        }
        /// <summary>
        /// For classes that only hold Translation fields, such as CoreTranslations.
        /// </summary>
        protected Translation()
        {
        }

        public string Text { get; private set; }

        string ITranslatable.Key => key;

        string ITranslatable.Text { get => Text; set => Text = value; }

        public static Translation Literal(string text)
        {
            return new Translation(text);
        }

        public override string ToString()
        {
            return this.Text;
        }

        internal static Translation Caption(DialogMsg msg)
        {
            // For example, a caption "Warning" gives the key "DialogMessages.Captions.Warning",
            // and "Warning" is also passed as the text.
            string key = string.Format("DialogMessages.Captions.{0}", msg.Caption);
            return new Translation(key, msg.Caption);
        }

        protected static Translation Create(string name, string text)
        {
            string key = string.Format("TextLiterals.{0}", name);
            return TranslationHelper.AddConstant(new Translation(key, text));
        }
    }
}

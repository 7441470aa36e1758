/*
 * Describes one language by display name, codes and base name, and lets ITranslatable set a
 * translated name. The interface's Text falls back to Name when no translation is set, while
 * ToString always returns the untranslated Name.
 */
namespace TorlaRio.Core.I18n
{
    public class Language : ITranslatable
    {
        private string key;

        public Language(string key, string text, string code, string legacyCode, string baseName)
        {
            this.key = key;
            this.Name = text;
            this.Code = code;
            this.LegacyCode = legacyCode;
            this.BaseName = baseName;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Stays null until a value is assigned through ITranslatable.Text.
        /// </summary>
        public string TranslatedName { get; private set; }

        public string Code { get; private set; }

        public string LegacyCode { get; private set; }

        public string BaseName { get; private set; }

        string ITranslatable.Key => key;

        string ITranslatable.Text { get => string.IsNullOrEmpty(TranslatedName) ? Name : TranslatedName; set => TranslatedName = value; }

        public override string ToString()
        {
            return Name;
        }
    }
}

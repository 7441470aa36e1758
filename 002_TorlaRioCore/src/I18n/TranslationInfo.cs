/*
 * Describes one translation store's language for display. Language comes from the store's file
 * name, which must equal a Language.Code. It holds the language's English name, its name in the
 * current language through GetTranslation, and its name as written in that store itself, with the
 * English name as fallback.
 */
using System.Linq;

namespace TorlaRio.Core.I18n
{
    public class TranslationInfo
    {
        public TranslationInfo(TranslationStore store)
        {
            Language = Languages.GetLanguage(store.FileName);

            this.EnglishName = this.Language.Name;

            string key = ((ITranslatable)this.Language).Key;

            this.TranslatedName = TranslationHelper.GetTranslation(key, EnglishName);

            var item = store.Translations.SingleOrDefault(x => x.Key == key);

            this.LocalName = item != null ? item.Text : EnglishName;
        }

        public Language Language { get; private set; }

        public string EnglishName { get; private set; }

        public string LocalName { get; private set; }

        public string TranslatedName { get; private set; }

        public override string ToString()
        {
            return EnglishName;
        }
    }
}

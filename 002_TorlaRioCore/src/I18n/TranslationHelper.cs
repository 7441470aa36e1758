/*
 * Central translation lookup. The static constructor registers store names and locations for the
 * alias list and the translation files. CheckLanguageIsSet then loads the aliases, reads each
 * known language's store into AllLanguageItems, selects Languages.Default or EnglishUS, and
 * registers every Language as a translatable constant. SetLanguage switches Items to the chosen
 * language's dictionary and rewrites each registered constant's Text. GetTranslation tries the
 * key, then its alias, then an optional alternate key, and otherwise logs the miss and returns the
 * default. Languages.Default is read only inside the static constructor.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TorlaRio.Core.I18n
{
    public static class TranslationHelper
    {
        static TranslationHelper()
        {
            // Registration must come before CheckLanguageIsSet, which reads both store types.
            StoreRegistry.RegisterAlias<List<Alias>>("Aliases");
            StoreRegistry.RegisterLocation<List<Alias>>(StoreLocation.ProgFilesData);

            StoreRegistry.RegisterAlias<TranslationStore>("Translations");
            StoreRegistry.RegisterLocation<TranslationStore>(StoreLocation.ProgFilesDataLang);


            CheckLanguageIsSet();
        }

        public static TranslationStore Missing { get; set; }

        /// <summary>
        /// Registered translatables by key; changing the language rewrites their Text in place.
        /// </summary>
        private static Dictionary<string, ITranslatable> Constants = new Dictionary<string, ITranslatable>();

        /// <summary>
        /// Original texts, kept so that a language lacking a key reverts the constant to its
        /// default rather than keeping the previous language's text.
        /// </summary>
        private static Dictionary<string, string> ConstantDefaults = new Dictionary<string, string>();

        public static Language Current { get; private set; }

        public static string CurrentLanguage { get; private set; }
        public static Language BaseOfCurrent { get; private set; }

        /// <summary>
        /// Key-to-text map of the active language. While it is null, GetTranslation returns the
        /// default text.
        /// </summary>
        private static Dictionary<string, string> Items;

        /// <summary>
        /// Dictionaries preloaded per language code. A language without a store has no entry.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> AllLanguageItems;

        public static T AddConstant<T>(T item)
            where T : ITranslatable
        {
            // Dictionary.Add throws on a duplicate, so each key can be registered only once.
            Constants.Add(item.Key, item);
            ConstantDefaults.Add(item.Key, item.Text);

            // The item is translated at once against the current language, then mutated and
            // returned.
            item.Text = GetTranslation(item.Key, item.Text);
            return item;
        }

        /// <summary>
        /// Memoized key-to-alias results, including identity entries for keys without an alias.
        /// </summary>
        private static Dictionary<string, string> Aliases;

        public static List<Language> AvailableLanguages()
        {
            List<string> languageNames = StoreHelper.SpecialNames<TranslationStore>();

            List<Language> list = new List<Language>();

            foreach (var item in languageNames)
            {
                LogHelper.Info(string.Format("Getting language for key :'{0}'", item));
                // Each store name must equal a Language.Code, or Single throws.
                Language language = Languages.GetLanguage(item);
                list.Add(language);
            }

            list.Sort(delegate (Language x, Language y)
            {
                return x.Name.CompareTo(y.Name);
            });

            return list;

        }

        public static List<TranslationInfo> AvailableLanguagesAsInfo()
        {
            List<string> languageNames = StoreHelper.SpecialNames<TranslationStore>();

            List<TranslationInfo> list = new List<TranslationInfo>();

            foreach (var item in languageNames)
            {
                // A store named "ja" is left out of this list.
                if (item == "ja")
                {
                    continue;
                }

                TranslationStore store = StoreHelper.Read<TranslationStore>(item);
                list.Add(new TranslationInfo(store));

            }

            list.Sort(delegate (TranslationInfo x, TranslationInfo y)
            {
                return x.Language.Name.CompareTo(y.Language.Name);
            });

            return list;

        }

        /// <summary>
        /// Returns one list per key, each holding that key's text in every available language,
        /// sorted by name. A language missing the key adds null at its position; for example, two
        /// keys and three languages give two lists of three entries.
        /// </summary>
        public static List<string>[] GetAllTranslations(params string[] keys)
        {
            List<Language> languages = AvailableLanguages();
            List<string>[] all = new List<string>[keys.Length];
            foreach (var i in Enumerable.Range(0, keys.Length))
            {
                all[i] = new List<string>();
            }

            foreach (var language in AvailableLanguages())
            {
                TranslationStore store = StoreHelper.Read<TranslationStore>(language.Code);
                int i = 0;
                foreach (var key in keys)
                {
                    all[i].Add(store.Translations.Where(d => d.Key == key).Select(d => d.Text).FirstOrDefault());
                    i++;
                }
            }
            return all;
        }

        /// <summary>
        /// Reads the store from disk on every call instead of using AllLanguageItems. A missing
        /// store yields an empty dictionary.
        /// </summary>
        public static void OldSetLanguage(Language language)
        {
            TranslationStore store = StoreHelper.Read<TranslationStore>(language?.Code);
            if (store == null)
            {
                store = new TranslationStore();
                store.Translations = new List<TranslationStore.TranslationItem>();
            }

            Current = language;

            CurrentLanguage = language.Code;
            BaseOfCurrent = !String.IsNullOrEmpty(language.BaseName) ? Languages.GetLanguageFromName(language.BaseName) : null;

            Items = store.Translations.ToDictionary(x => x.Key , x => x.Text);

            if (TorlaRio.Core.Constants.IsCollectingTranslations)
            {
                return;
            }

            foreach (var item in Constants)
            {
                string text;
                item.Value.Text = Items.TryGetValue(item.Key, out text) ? text : ConstantDefaults[item.Key];
            }
        }

        public static void SetLanguage(Language language)
        {
            Current = language;

            CurrentLanguage = language.Code;
            BaseOfCurrent = !String.IsNullOrEmpty(language.BaseName) ? Languages.GetLanguageFromName(language.BaseName) : null;

            // A code without a preloaded store gives an empty map, so every lookup falls back to
            // its default.
            if(language.Code != null && AllLanguageItems.ContainsKey(language.Code))
                Items = AllLanguageItems[language.Code];
            else
                Items = new Dictionary<string, string>();

            // While translations are being collected, the constants keep their current texts.
            if (TorlaRio.Core.Constants.IsCollectingTranslations)
            {
                return;
            }

            foreach (var item in Constants)
            {
                string text;
                // Example: a constant with default "Dutch" gets "Dutch" back in a language lacking
                // its key.
                item.Value.Text = Items.TryGetValue(item.Key, out text) ? text : ConstantDefaults[item.Key];
            }
        }

        public static string GetTranslation(ITranslatable translatable)
        {
            return GetTranslation(translatable.Key, translatable.Text);
        }

        public static string GetTranslation(string key, string defaultText)
        {
            return GetTranslation(key, defaultText, null);
        }

        public static string GetTranslation(string key, string defaultText, string alternateKey)
        {
            return GetTranslation(Items, key, defaultText, alternateKey);
        }

        private static string GetTranslation(Dictionary<string, string> items, string key, string defaultText, string alternateKey)
        {
            if (items == null)
            {
                return defaultText;
            }

            string text;

            if (items.TryGetValue(key, out text)) { return text; }

            string aliasKey = TranslationHelper.GetAliasKey(key);

            if (items.TryGetValue(aliasKey, out text)) { return text; }
            if (alternateKey != null && items.TryGetValue(alternateKey, out text)) { return text; }

            // Each miss is logged as an Item element holding the key and the default text.
            LogHelper.LogMissingTranslations(string.Format("<Item key=\"{0}\">{1}</Item>", key, defaultText));

            return defaultText;
        }

        /// <summary>
        /// Walks the key's dot-separated prefixes from longest to shortest, swaps the first one
        /// that has an alias, and appends the stripped suffix back. Example: with alias
        /// "Forms.Edit" to "Forms.Base", the key "Forms.Edit.Save.Text" tries "Forms.Edit.Save",
        /// then "Forms.Edit", giving "Forms.Base.Save.Text".
        /// </summary>
        private static string GetAliasKey(string key)
        {
            if (Aliases.ContainsKey(key))
                return Aliases[key];

            string remainder = key;
            string alias = String.Empty;
            int lastDotIndex = remainder.LastIndexOf('.');

            // The condition > 0 stops the loop before a leading dot, so the first segment is never
            // stripped.
            while (lastDotIndex > 0)
            {
                alias = remainder.Substring(lastDotIndex) + alias;
                remainder = remainder.Substring(0, lastDotIndex);

                if (Aliases.ContainsKey(remainder))
                {
                    string aliasKey = Aliases[remainder] + alias;
                    Aliases.Add(key, aliasKey);
                    return aliasKey;
                }

                lastDotIndex = remainder.LastIndexOf('.');
            }

            // Caching the identity result spares later lookups of the same key the prefix walk.
            Aliases.Add(key, key);
            return key;
        }

        public static TranslationStore Export()
        {
            // Snapshot of every constant's current text, named after the current language code.
            TranslationStore store = new TranslationStore { FileName = TranslationHelper.CurrentLanguage };
            Constants.ToList().ForEach(x => store.Add(x.Key, x.Value.Text));
            return store;
        }

        private static void CheckLanguageIsSet()
        {
            if (Aliases == null)
            {
                IOHelper.CheckFileExists(StoreRegistry.GetPath<List<Alias>>(null), "Aliases file");
                List<Alias> aliasItems = StoreHelper.Read<List<Alias>>();
                // ToDictionary throws if the alias file lists a key twice.
                Aliases = aliasItems.ToDictionary(x => x.Key, x => x.AliasKey);
            }

            AllLanguageItems = new Dictionary<string, Dictionary<string, string>>();

            foreach (Language item in Languages.All)
            {
                TranslationStore store = StoreHelper.Read<TranslationStore>(item.Code);
                if (store == null)
                {
                    continue;
                }
                Dictionary<string, string> items = store.Translations.ToDictionary(x => x.Key, x => x.Text);
                if (AllLanguageItems.ContainsKey(item.Code))
                    AllLanguageItems[item.Code] = items;
                else
                    AllLanguageItems.Add(item.Code, items);
            }

            // Must run after AllLanguageItems is filled, because SetLanguage reads it.
            SetLanguage(Languages.Default ?? Languages.EnglishUS);

            // Languages are registered after SetLanguage, so AddConstant translates their names
            // into the selected language straight away.
            foreach (var item in Languages.All)
            {
                AddConstant(item);
            }
        }
    }
}

/*
 * Turns enum values into translated display texts and back. For each enum type it caches two
 * parallel lists, values and their texts at matching positions, so one index converts in both
 * directions. Each key is GetKeyPrefix filled with the value name, and the value name is the
 * fallback text. The GetEnumTexts, GetEnumText and GetOrderedEnumTexts methods first call
 * CheckLanguage, which empties both caches when TranslationHelper.CurrentLanguage changes.
 * Convert, ConvertBack and GetValuesOf only read the caches, so the type must have been filled
 * since the last language change.
 */
using TorlaRio.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorlaRio.Core.I18n
{
    public class EnumTranslator
    {
        /// <summary>
        /// Texts[t][i] is always the text of Values[t][i]; both are filled together.
        /// </summary>
        private static readonly Dictionary<Type, List<object>> Values = new Dictionary<Type, List<object>>();
        private static readonly Dictionary<Type, List<string>> Texts = new Dictionary<Type, List<string>>();

        /// <summary>
        /// Language the caches were built for, compared on each check.
        /// </summary>
        private static string LastLanguage = null;

        //This function must be called in order to get the posible text values of an enumeration, before using the convert functions
        //THe T type MUST be the enumeration type
        public static List<string> GetEnumTexts<T>()
            where T : struct
        {
            CheckLanguage();

            Type enumType = typeof(T);
            // A cache hit returns the cached List instance itself, so a caller that modifies it
            // changes the cache.
            if (Values.ContainsKey(enumType))
            {
                return Texts[enumType];
            }

            string prefix = GetKeyPrefix(enumType);

            List<object> values = ListHelper.GetEnumValuesAsObj<T>();
            Values[enumType] = values;
            // Example: value Red of enum Color nested in class Car has key "Enums.Car.Color.Red"
            // and falls back to "Red".
            List<string> texts = new List<string>(values.Select(x => TranslationHelper.GetTranslation(string.Format(prefix, x), x.ToString())));
            Texts[enumType] = texts;
            return texts;
        }

        //This function must be called in order to get an ordered calls
        //THe T type MUST be the enumeration type
        public static List<string> GetOrderedEnumTexts<T>(Func<T, int> comparer)
            where T : struct
        {
            CheckLanguage();

            Type enumType = typeof(T);
            string prefix = GetKeyPrefix(enumType);

            List<object> values = ListHelper.GetEnumValuesAsObj<T>();
            // Leaves the caches untouched and sorts ascending by the int the comparer returns for
            // each value.
            List<string> texts = values.Cast<T>().OrderBy(comparer).Select(x => TranslationHelper.GetTranslation(string.Format(prefix, x), x.ToString())).ToList();

            return texts;
        }

        public static string GetKeyPrefix(Type enumType)
        {
            string typeName = enumType.Name;
            // Only the immediate declaring type is added, however deep the nesting.
            if (enumType.DeclaringType != null)
            {
                typeName = enumType.DeclaringType.Name + "." + typeName;
            }

            return "Enums." + typeName + ".{0}";
        }

        //This function must be called if you done know which items the enumeration list will contain
        //New items will be added and null will have the value -1
        public static List<string> GetEnumTexts<T>(IEnumerable<T> items)
            where T : struct
        {
            CheckLanguage();
            // Fills the cache on demand so Convert can find the type.
            if (!Values.ContainsKey(typeof(T)))
            {
                GetEnumTexts<T>();

            }

            return items.Select(x => Convert(x)).ToList();
        }

        public static string GetEnumText<T>(T what)
            where T : struct
        {
            CheckLanguage();
            if (!Values.ContainsKey(typeof(T)))
            {
                GetEnumTexts<T>();
            }

            return Convert(what);
        }


        public static List<T> GetValuesOf<T>(IEnumerable<string> values)
            where T : struct
        {
            Type enumType = typeof(T);

            if (!Texts.ContainsKey(enumType)) { throw new InvalidOperationException("GetEnumTexts must have been called on " + enumType.Name + " since the last change in language"); }

            // ConvertBack returns object, and the cast unboxes it to T.
            return values.Select(x => (T)ConvertBack(x, enumType)).ToList();

        }

        public static string Convert(object value)
        {
            if (value == null)
            {
                return null;
            }

            Type enumType = value.GetType();
            // Matching uses boxed value equality. A type not yet cached throws on the dictionary
            // lookup, and a value absent from the list gives index -1, which the list indexer
            // rejects.
            int index = Values[enumType].IndexOf(value);

            return Texts[enumType][index];

        }

        public static object ConvertBack(object value, Type targetType)
        {
            if (value == null)
            {
                return null;
            }

            // A generic target such as Nullable<T> is reduced to its first type argument, so the
            // enum type keys the caches.
            if (targetType.IsGenericType)
            {
                targetType = targetType.GetGenericArguments()[0];
            }

            string text = value as string;
            // If two values share a text, the first value in the list is returned.
            int index = Texts[targetType].IndexOf(text);
            return Values[targetType][index];

        }



        private static void CheckLanguage()
        {
            // Clearing forces every enum to be translated again on its next GetEnumTexts.
            if (LastLanguage != TranslationHelper.CurrentLanguage)
            {
                Values.Clear();
                Texts.Clear();
                LastLanguage = TranslationHelper.CurrentLanguage;
            }
        }


    }
}

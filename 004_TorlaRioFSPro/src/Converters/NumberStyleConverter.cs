using System.Text;

namespace TorlaRio.FSPro.Converters
{
    /// <summary>
    /// Writes a number the way Word numbers pages and titles in letter and roman styles.
    /// </summary>
    public static class NumberStyleConverter
    {
        private static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        private static readonly string[] RomanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        /// <summary>
        /// Upper case, for example 14 gives "XIV".
        /// </summary>
        public static string ToRomanNumeral(int number)
        {
            var result = new StringBuilder();
            for (int i = 0; i < RomanValues.Length; i++)
            {
                for (; number >= RomanValues[i]; number -= RomanValues[i])
                    result.Append(RomanDigits[i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Lower case; past "z" the letter repeats, so 27 gives "aa" and 53 gives "aaa".
        /// </summary>
        public static string GetLetterNumber(int number)
        {
            if (number < 1)
                return string.Empty;
            return new string((char)('a' + (number - 1) % 26), (number - 1) / 26 + 1);
        }
    }
}

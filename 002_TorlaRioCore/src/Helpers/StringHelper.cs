/*
 * String extension helpers for trimming, capitalizing, splitting camel-case text, stream
 * conversion, enum parsing and cutting substrings around the last occurrence of a key. Humanize
 * builds the shared Capitals map on its first call and reuses it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Provides helper methods for dealing with strings.
	/// </summary>
	public static class StringHelper
	{
		private static Dictionary<string, string> Capitals;

		public static string TrimAndRemoveEndingChars(this string txt, params char[] endings)
		{
			txt = txt.Trim();
			// Loops so that several trailing marks separated by spaces all go, e.g. "Done. ;" with
			// '.' and ';' gives "Done".
			while (txt.Length > 0)
			{
				var last = txt[txt.Length - 1];
				if (endings.Contains(last))
				{
					txt = txt.Substring(0, txt.Length - 1).TrimEnd();
				}
				else
				{
					break;
				}
			}
			return txt;
		}

		public static string RemoveNonXmlChar(this string txt, char remove = (char)0007)
		{
			return txt.Trim().Replace(remove, ' ');
		}

		public static string Capitalize(this string txt)
		{
			if (string.IsNullOrEmpty(txt))
			{
				// Null and empty input both return null, not an empty string.
				return null;
			}
			return txt.Substring(0, 1).ToUpper() + txt.Substring(1);
		}

		public static string FirstStartingWith(this List<string> list, string what)
		{
			return list.FirstOrDefault(x => x.StartsWith(what, StringComparison.OrdinalIgnoreCase));
		}

		public static string Humanize(string what)
		{
			if (Capitals == null)
			{
				// Maps each capital letter to itself preceded by a space.
				Capitals = "QWERTYUIOPASDFGHJKLZXCVBNM".ToCharArray().Select(x => x.ToString()).ToDictionary(x => x, x => " " + x);
			}
			foreach (var replace in Capitals)
			{
				what = what.Replace(replace.Key, replace.Value);
			}
			// Replacing every capital puts a space before each one, e.g. "SaveAsFile" becomes "
			// Save As File"; the leading space is then dropped.
			return what.StartsWith(" ") ? what.Substring(1) : what;
		}


		public static Stream ToStream(this string content)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(content));
		}

		// https://forums.asp.net/t/1139305.aspx?Remove+special+characters+from+a+string+in+C+
		public static string RemoveSpecialCharacters(string s, bool removeSpaces)
		{
			if (removeSpaces)
			{
				//regular expression to remove all special characters and spaces
				return Regex.Replace(s, "[^0-9a-zA-Z]+", string.Empty);
			}
			else
			{
				Regex pattern = new Regex("[ ]{2,}");
				// Strips everything except ASCII letters, digits and whitespace, then collapses
				// runs of two or more spaces into one.
				return pattern.Replace(Regex.Replace(s, "[^0-9a-zA-Z\\s]+", string.Empty), " ").Trim();
			}
		}

		public static T ParseEnum<T>(string value, bool capitalize) where T : struct
		{
			if (capitalize)
			{
				value = Capitalize(value);
			}
			// Enum.Parse here is case sensitive and throws for names that don't match.
			return (T)Enum.Parse(typeof(T), value);
		}

		public static string GetSubStringAfterLastKey(this string str, string key)
		{
			var idx = str.LastIndexOf(key, StringComparison.Ordinal);
			// Returns empty, not the whole string, when the key is absent.
			if (idx == -1) return string.Empty;
			return str.Substring(idx + key.Length);
		}
		public static string GetSubStringBeforeLastKey(this string str, string key, string key2 = "")
		{
			var idx = str.LastIndexOf(key, StringComparison.Ordinal);
			if (idx == -1) return string.Empty;
			var sub = str.Substring(0, idx);
			//BANK_v7_02/VR_v7, we also need the vr parth
			if (string.IsNullOrEmpty(key2)) return sub;
			// With key2, returns the text between the last key2 and the last key, e.g. "A/B_v7/C"
			// with key "/" and key2 "_" gives "v7".
			idx = sub.LastIndexOf(key2, StringComparison.Ordinal);
			if (idx == -1) return string.Empty;
			sub = sub.Substring(idx + key2.Length);
			return sub;
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorlaRio.Core.Helpers
{
	/// <summary>
	/// Provides helper methods for dealing with lists.
	/// </summary>
	public static class ListHelper
	{
		/// <summary>
		/// Returns the element at oldIndex only while at least one element follows it; otherwise
		/// falls back to the last element. With 3 items, index 1 gives item 1, index 2 or 5 gives
		/// item 2, and an empty list gives default(T).
		/// </summary>
		public static T IndexOrDefault<T>(this IList<T> list, int oldIndex)
		{
			if (list.Count > oldIndex + 1)
			{
				return list[oldIndex];
			}
			else if (list.Count > 0)
			{
				return list[list.Count - 1];
			}
			else return default(T);
		}

		public static void RemoveAllContainedIn<T>(this List<T> list, List<T> from)
		{
			// Contains on a List is a linear scan, so the cost grows with the length of both
			// lists.
			list.RemoveAll(x => from.Contains(x));
		}

		/// <summary>
		/// Every element is cast to T, so an element of any other type makes the enumeration throw.
		/// </summary>
		public static bool ContainsKey<T>(this IEnumerable list, Func<T, string> keySelector, string key)
		{
			var enumList = list.Cast<T>();
			return enumList.Any(x => keySelector(x) == key);
		}
		/// <summary>
		/// Returns the value for a given key in a dictionary.
		/// </summary>
		/// <typeparam name="TK">Type of the key.</typeparam>
		/// <typeparam name="TV">Type of the value.</typeparam>
		/// <param name="list">Dictionary.</param>
		/// <param name="value">Value (of the key) to be looked for.</param>
		/// <returns>Key for this value.</returns>
		public static TK KeyForValue<TK, TV>(this Dictionary<TK, TV> list, TV value)
		{
			// Throws when no entry holds the value; when several do, the key of the first one
			// enumerated is returned.
			return list.First(x => x.Value.Equals(value)).Key;
		}

		/// <summary>
		/// Gets the value + provides a default, returning that if not found
		/// </summary>
		/// <typeparam name="TK">Type of the key.</typeparam>
		/// <typeparam name="TV">Type of the value.</typeparam>
		/// <param name="dict">Dictionary.</param>
		/// <param name="key">Key.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Value for this key, or the default value.</returns>
		public static TV ValueOrDefault<TK, TV>(this Dictionary<TK, TV> dict, TK key, TV defaultValue)
		{
			TV value;

			return dict.TryGetValue(key, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Gets the list of values of a property of a list of objects.
		/// </summary>
		/// <typeparam name="T">Type of each object.</typeparam>
		/// <typeparam name="TProp">Type of the property.</typeparam>
		/// <param name="list">The list to get the values from.</param>
		/// <param name="value">value(Getter) method for the property to get te values of.</param>
		/// <returns>List of values.</returns>
		public static List<TProp> GetValues<T, TProp>(IEnumerable<T> list, Func<T, TProp> value)
		{
			return list.Select(x => value(x)).ToList();
		}

		public static List<T> GetEnumValues<T>()
		{
			return Enum.GetValues(typeof(T)).Cast<T>().ToList();
		}

		public static List<object> GetEnumValuesAsObj<T>()
		{
			return Enum.GetValues(typeof(T)).Cast<object>().ToList();
		}


		public static ObservableCollection<T> FromItems<T>(params T[] items)
		{
			return new ObservableCollection<T>(items);
		}

		/// <summary>
		/// Reads the first generic argument of the runtime type, so a non-generic collection such
		/// as an array has none and indexing it throws.
		/// </summary>
		public static bool IsOfType(IEnumerable list, Type t)
		{
			return list.GetType().GetGenericArguments()[0] == t;
		}
	}
}

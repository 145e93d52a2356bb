using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuaraNo.Common.Collections
{
	public static class ListExtension
	{

		public static List<T> AddNotNull<T>(this List<T> list, T? item)
		{
			if (item != null)
				list.Add(item);

			return list;
		}

		public static List<T> AddNotNull<T>(this List<T> list, IEnumerable<T>? items)
		{
			if (items != null)
				list.AddRange(items.Where(i => i != null));

			return list;
		}

		/// <summary>
		/// Joins the items with the separator, e.g. [a, b] with ':' gives "a:b".
		/// </summary>
		public static string Combine(this List<string> list, char separator)
			=> string.Join(separator, list);

		/// <summary>
		/// The first match, or null when nothing matches, for sequences of structs.
		/// </summary>
		public static T? FirstOrNull<T>(this IEnumerable<T> source, Func<T, bool> predicate)
			where T : struct
		{
			foreach (var item in source)
			{
				if (predicate(item))
					return item;
			}

			return null;
		}

		/// <summary>
		/// Null when the key is missing.
		/// </summary>
		public static object? GetValue(this IDictionary dictionary, object key)
			=> dictionary.Contains(key) ? dictionary[key] : null;

	}
}

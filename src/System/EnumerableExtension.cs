using System.Collections.Generic;
using System.Linq;

namespace System
{
	public static class EnumerableExtension
	{

		/// <summary>
		/// A null sequence counts as empty.
		/// </summary>
		public static bool IsEmpty<T>(this IEnumerable<T>? source)
			=> source == null || !source.Any();

	}
}

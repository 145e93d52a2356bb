using System;
using System.Linq;

namespace QuaraNo.Common.Convert
{
	public static class StringConvertExtension
	{

		/// <summary>
		/// Starts every word with a capital letter and joins the words, e.g. "order id" gives
		/// "OrderId"; words are split at whitespace, '_' and '-'.
		/// </summary>
		public static string CamelCase(this string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			return string.Concat(value.Split(new[] { ' ', '\t', '_', '-' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
		}

	}
}

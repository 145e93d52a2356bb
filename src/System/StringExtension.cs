using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System
{
	public static class StringExtension
	{

		/// <summary>
		/// Trims the text and collapses each run of whitespace inside it to one space.
		/// </summary>
		public static string Slim(this string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			return string.Join(" ", value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// Keeps letters and digits, and the characters given in keep, e.g. "a-b_c" with '_' gives
		/// "ab_c".
		/// </summary>
		public static string LettersDigitsOnly(this string value, params char[] keep)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			return new string(value.Where(c => char.IsLetterOrDigit(c) || keep.Contains(c)).ToArray());
		}

		/// <summary>
		/// Cuts the text to at most max characters; a max of zero or less leaves it whole.
		/// </summary>
		public static string Max(this string value, int max)
		{
			if (string.IsNullOrEmpty(value) || max <= 0 || value.Length <= max)
				return value;

			return value.Substring(0, max);
		}

		public static string NormalizeResponse(string text)
			=> NormalizeResponse(text, -1);

		public static string NormalizeResponse(string text, int max)
			=> NormalizeResponse(text, max, false, true);

		/// <summary>
		/// Removes control characters and, unless keepWhiteSpaces is set, collapses whitespace to
		/// single spaces and trims the ends, also after a cut. A positive max cuts the result; with
		/// useSurrogatePair the cut never splits a surrogate pair.
		/// </summary>
		public static string NormalizeResponse(string text, int max, bool keepWhiteSpaces, bool useSurrogatePair)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			var sb = new StringBuilder(text.Length);
			var space = false;
			foreach (var chr in text)
			{
				if (char.IsWhiteSpace(chr) && !keepWhiteSpaces)
				{
					space = true;
					continue;
				}

				if (char.IsControl(chr) && !char.IsWhiteSpace(chr))
					continue;

				if (space && sb.Length > 0)
					sb.Append(' ');
				space = false;
				sb.Append(chr);
			}

			if (max > 0 && sb.Length > max)
			{
				var length = max;
				if (useSurrogatePair && char.IsHighSurrogate(sb[length - 1]))
					length--;
				sb.Length = length;
			}

			return keepWhiteSpaces ? sb.ToString() : sb.ToString().TrimEnd();
		}

		/// <summary>
		/// Splits the text at the separator and trims each segment; empty segments are left out.
		/// </summary>
		public static List<string> BreakIntoSegments(string text, char separator)
		{
			return text.Split(separator)
				.Select(s => s.Trim())
				.Where(s => s.Length > 0)
				.ToList();
		}

	}
}

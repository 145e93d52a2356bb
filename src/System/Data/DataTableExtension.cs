/*
 * Finds columns of a DataTable by case-insensitive name, either exact or by prefix, and returns
 * their position or throws ColumnNotFoundException with the name asked for. Every lookup goes
 * through ColumnIndexOrNull, which scans the columns in order and stops at the first match.
 */
using System.Collections.Generic;

namespace System.Data
{
	public static class DataTableExtension
	{

		public static int ColumnIndex(this DataTable dt, string key)
			=> dt.ColumnIndexOrNull(key, exact: true) ?? throw new ColumnNotFoundException(key);

		public static int ColumnStartsWidth(this DataTable dt, string key)
			=> dt.ColumnIndexOrNull(key, exact: false) ?? throw new ColumnNotFoundException(key);

		/// <summary>
		/// Keys are tried in order and the first key that matches any column wins; if none match,
		/// the exception names the first key.
		/// </summary>
		public static int ColumnStartsWidth(this DataTable dt, string[] keys)
		{
			foreach (var key in keys)
			{
				var index = dt.ColumnIndexOrNull(key, exact: false);
				if (index != null)
					return index.Value;
			}

			throw new ColumnNotFoundException(keys[0]);
		}

		public static Dictionary<int, string> GetColumnNamesWithIndex(this DataTable dt)
		{
			var result = new Dictionary<int, string>();

			foreach (DataColumn column in dt.Columns)
			{
				// IndexOf gives the column's position, so the keys run from 0 to the column count
				// minus one.
				result.Add(dt.Columns.IndexOf(column), column.ColumnName);
			}

			return result;
		}

		public class ColumnNotFoundException(string column) : Exception
		{
			public string Column { get; private set; } = column;
		}

		public static int? ColumnIndexOrNull(this DataTable dt, string columnName, bool exact)
		{
			// i counts columns in order and is returned as the match position.
			var i = 0;
			foreach (DataColumn dataColumn in dt.Columns)
			{
				// With exact false, the first column whose name starts with the key wins: for
				// columns Name and NameFull, key "name" gives 0 and key "namef" gives 1.
				if (exact && string.Compare(dataColumn.ColumnName, columnName, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
				else if (!exact && dataColumn.ColumnName.StartsWith(columnName, StringComparison.OrdinalIgnoreCase))
					return i;
				i++;
			}

			return null;
		}

		/// <summary>
		/// Throws ColumnNotFoundException rather than returning null when the name is not present.
		/// </summary>
		public static DataColumn FindColumn(this DataTable dt, string columnName)
			=> dt.Columns[dt.ColumnIndexOrNull(columnName, exact: true) ?? throw new ColumnNotFoundException(columnName)];

	}

}

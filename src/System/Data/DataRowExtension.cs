/*
 * Reads typed values from a DataRow through ConvertValue, and tests whether a row holds any data.
 */
using System.Linq;
using QuaraNo.Common;

namespace System.Data
{

	public static class DataRowExtension
	{

		public static T As<T>(this DataRow row, string key)
		{
			return ConvertValue.To<T>(row[key]);
		}

		public static T As<T>(this DataRow row, int index)
		{
			return ConvertValue.To<T>(row[index]);
		}

		public static bool IsEmpty(this DataRow? row)
		{
			// A row is empty when every cell is null or DBNull; a null row and a row with no
			// columns also count as empty.
			if (row != null)
				return row.ItemArray.Count(v => v != null && v != DBNull.Value) == 0;

			return true;
		}

	}

}

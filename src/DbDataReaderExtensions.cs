/*
 * Reads columns from a DbDataReader into values keyed by field, relabeling every DateTime as local
 * time on the way out.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace QuaraNo.Orm
{
	public static class DbDataReaderExtensions
	{

		public static Dictionary<iMetaDataField, object?> ToDictionary(
			this DbDataReader reader,
			Dictionary<string, iMetaDataField> fieldMapping
		)
		{
			var dictionary = new Dictionary<iMetaDataField, object?>();
			foreach (var kvp in fieldMapping)
			{
				var metaDataField = kvp.Value;
				// When several column names map to the same field, the first in the mapping's
				// enumeration order wins and the others are not read.
				if (!dictionary.ContainsKey(metaDataField))
				{
					dictionary.Add(metaDataField, reader.GetFixedValue(kvp.Key));
				}
			}
			return dictionary;
		}

		public static object? GetFixedValue(this DbDataReader reader, string key)
			=> FixValue(reader[key]);

		public static object? GetFixedValue(this DbDataReader reader, int index)
			=> FixValue(reader[index]);

		public static object? FixValue(object? value)
		{
			if (value != null && ((value is DateTime)))
			{
				var kind = ((DateTime)value).Kind;
				if (kind != DateTimeKind.Local)
				{
					// SpecifyKind changes only the label, not the clock time: 12:00 Utc becomes
					// 12:00 Local, not shifted by the offset. Non-DateTime values, DBNull
					// included, pass through unchanged.
					value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Local);
				}
			}
			return value;
		}

	}

}

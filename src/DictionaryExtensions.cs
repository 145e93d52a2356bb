/*
 * Looks up the alias key under which a field is registered in an alias map, searching the values
 * rather than the keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{

	public static class DictionaryExtensions
	{

		/// <summary>
		/// Returns the first matching key in dictionary enumeration order, or null when none
		/// matches; this overload compares the entity field's underlying Field.
		/// </summary>
		public static string? MatchAlias(this Dictionary<string, iMetaDataField> aliasList, iEntityField entityField)
			=> aliasList
				.Where(a => a.Value == entityField.Field)
				.Select(i => i.Key)
				.FirstOrDefault();

		public static string? MatchAlias(this Dictionary<string, iMetaDataField> aliasList, iMetaDataField field)
			=> aliasList
				.Where(a => a.Value == field)
				.Select(i => i.Key)
				.FirstOrDefault();

		/// <summary>
		/// This overload compares each stored field with Equals against the name string, so its
		/// result depends on how the field type defines Equals.
		/// </summary>
		public static string? MatchAlias(this Dictionary<string, iMetaDataField> aliasList, string fieldname)
			=> aliasList
				.Where(a => a.Value.Equals(fieldname))
				.Select(i => i.Key)
				.FirstOrDefault();

	}

}

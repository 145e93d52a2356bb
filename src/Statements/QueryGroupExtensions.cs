/*
 * Adds a projector's non-aggregated fields to a query both as GROUP BY columns and as selected
 * fields.
 */
using System;
using System.Linq;
using QuaraNo.Common;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm.Statements
{
	public static class QueryGroupExtensions {

		public static Query 
		AddGroupingAndFieldsNoAggregation(this Query query, EntityProjectionFields projector) 
		{
			// A field is kept only if its table is referenced by the query and its type is not
			// exactly MetaDataFieldWithAggregation; the comparison is exact, so subclasses of that
			// type are kept. The same query is returned for chaining.
			var fields = projector
				.Fields()
				.Where(f => query.ReferencedTables.Contains(f.Parent) && f.GetType() != typeof(MetaDataFieldWithAggregation))
				.ToList();

			query
				.AddGroup(fields)
				.AddField(fields);
			return query;
		}

	}
}

using System.Collections.Generic;
using System.Linq;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
	
	public static class QueryGroupExtensions
	{

		/// <summary>
		/// Adds every field of the table that is not yet grouped, so repeated calls add no
		/// duplicates.
		/// </summary>
		public static Query AddGroup(this Query query, iMetaDataTable table)
		{
			foreach (var field in table.ToList())
			{
				if (!query.GroupBy.Contains(field))
				{
					query.AddGroup(field);
				}
			}

			return query;
		}

		public static Query AddGroup(this Query query, List<iMetaDataField> fields)
		{
			foreach (var field in fields)
			{
				if (!query.GroupBy.Contains(field))
				{
					query.AddGroup(field);
				}
			}

			return query;
		}

		/// <summary>
		/// In case some field on the outer (where the user is selecting from)
		/// table has any aggregation functions on it (e.g. count), this call
		/// produces a SQL GROUP BY that groups all fields not carying an
		/// aggregation function (other than count) and adds the fields themselves
		/// to the projection.
		/// </summary>
		public static Query AddGroupingAndFields(this Query query, EntityProjectionFields projector)
		{

			// Keeps fields of referenced tables, plus aggregates from any table.
			var fields = projector.Fields()
				.Where(f => query.ReferencedTables.Contains(f.Parent) || f.GetType() == typeof(MetaDataFieldWithAggregation))
				.Distinct().ToList();

			// Groups only fields of exactly the type MetaDataFieldWithAggregation's opposite; a
			// subclass of it would still be grouped.
			foreach (var field in fields
				.Where(f => f.GetType() != typeof(MetaDataFieldWithAggregation))
				.Distinct().ToList())
			{
				query.AddGroup(field);
			}

			// Projects aggregates and grouped fields alike, in projector order.
			query.AddField(fields);

			return query;
		}

		/// <summary>
		/// In case some field on the outer (where the user is selecting from)
		/// table has any aggregation functions on it (e.g. count), this call
		/// produces a SQL GROUP BY that groups all fields not carying an
		/// aggregation function (other than count) and adds the fields themselves
		/// to the projection. It also adds the primary key to the group by clause.
		/// </summary>
		[System.Obsolete("Use full grouping!", true)]
		public static Query AddGroupingPrimaryKeyAndFields(this Query query, EntityProjectionFields projector)
		{

			var fields = projector.Fields()
				.Where(f => query.ReferencedTables.Contains(f.Parent) || f.GetType() == typeof(MetaDataFieldWithAggregation))
				.Distinct().ToList();

			var primaryKeys = fields
				.Where(f => f.GetType() != typeof(MetaDataFieldWithAggregation) && f.PrimaryKey)
				.Distinct().ToList();

			// Use every primary key in group by clause
			query.AddGroup(primaryKeys).AddField(fields);

			return query;
		}

	}

}

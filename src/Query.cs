using System.Collections.Generic;

namespace QuaraNo.Orm
{
	/// <summary>
	/// A select, update or delete request over one table with its joins, built fluently.
	/// </summary>
	public class Query
	{
		public Query() : this(new QueryParameters())
		{
		}

		public Query(iMetaDataTable table) : this()
		{
			Table = table;
		}

		protected Query(QueryParameters parameters)
		{
			Parameters = parameters;
		}

		/// <summary>
		/// Works on a deep copy of the parameters, so changing the new query leaves the given
		/// parameters as they are.
		/// </summary>
		public static Query Create(QueryParameters parameters) => new Query(parameters.Clone());

		public QueryParameters Parameters { get; }

		public iMetaDataTable? Table
		{
			get => Parameters.Table;
			set => Parameters.Table = value;
		}

		public ConditionCollection Conditions => Parameters.Conditions;

		public MetaDataFieldCollection Fields => Parameters.Fields;

		public OrderByCollection OrderBy => Parameters.OrderBy;

		public GroupBy GroupBy => Parameters.GroupBy;

		public Limit Limit => Parameters.Limit;

		public ReferencedMetaDataCollection ReferencedTables => Parameters.ReferencedTables;

		public Query SetTable(iMetaDataTable table)
		{
			Table = table;
			return this;
		}

		public Query AddCondition(ICondition condition)
		{
			Conditions.Add(condition);
			return this;
		}

		public Query AddJoin(IQueryJoin join)
		{
			Parameters.Joins.Add(join);
			return this;
		}

		public Query AddField(List<iMetaDataField> fields)
		{
			Fields.Add(fields);
			return this;
		}

		public Query AddGroup(iMetaDataField field)
		{
			GroupBy.Add(field);
			return this;
		}
	}
}

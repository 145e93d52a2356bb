using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuaraNo.Orm
{
	/// <summary>
	/// Everything a query is made of: its table, conditions, joins, fields, order, grouping and
	/// limit.
	/// </summary>
	public class QueryParameters
	{
		public QueryParameters()
		{
			ReferencedTables = new ReferencedMetaDataCollection(this);
			Fields = new MetaDataFieldCollection(ReferencedTables);
		}

		public iMetaDataTable? Table { get; set; }

		public ConditionCollection Conditions { get; set; } = new ConditionCollection();

		public List<IQueryJoin> Joins { get; } = new List<IQueryJoin>();

		/// <summary>
		/// While no field is added, every field of every referenced table is selected.
		/// </summary>
		public MetaDataFieldCollection Fields { get; private set; }

		public OrderByCollection OrderBy { get; private set; } = new OrderByCollection();

		public GroupBy GroupBy { get; private set; } = new GroupBy();

		public Limit Limit { get; } = new Limit();

		public ReferencedMetaDataCollection ReferencedTables { get; }

		/// <summary>
		/// Deep copy: conditions, joins, the added fields, order and grouping are copied, so the
		/// copy can be changed on its own.
		/// </summary>
		public QueryParameters Clone()
		{
			var result = new QueryParameters
			{
				Table = Table,
				Conditions = (ConditionCollection)Conditions.Clone(),
				OrderBy = new OrderByCollection().Add(OrderBy),
				GroupBy = GroupBy.Clone(),
			};
			result.Joins.AddRange(Joins.Select(j => j.Clone()));
			// Contains only sees added fields, so a copy of a query selecting every field keeps
			// following its own referenced tables.
			result.Fields.Add(Fields.ToList().Where(Fields.Contains).ToList());
			result.Limit.StartRow = Limit.StartRow;
			result.Limit.MaxRows = Limit.MaxRows;
			return result;
		}
	}

	/// <summary>
	/// Rows to skip and the most rows to return; a MaxRows of zero returns every row.
	/// </summary>
	public class Limit
	{
		public int StartRow { get; set; }

		public int MaxRows { get; set; }
	}

	/// <summary>
	/// The tables a query reads from: its main table and each joined table, read live from the
	/// query parameters.
	/// </summary>
	public class ReferencedMetaDataCollection : IEnumerable<iMetaDataTable>
	{
		private QueryParameters _parameters;

		public ReferencedMetaDataCollection(QueryParameters parameters)
		{
			_parameters = parameters;
		}

		public bool Contains(iMetaDataTable table) => ToList().Contains(table);

		public List<iMetaDataTable> ToList()
		{
			var list = new List<iMetaDataTable>();
			if (_parameters.Table != null)
				list.Add(_parameters.Table);
			foreach (var join in _parameters.Joins.OfType<IQueryConditionJoin>())
			{
				if (join.Table != null && !list.Contains(join.Table))
					list.Add(join.Table);
			}
			return list;
		}

		public IEnumerator<iMetaDataTable> GetEnumerator() => ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

namespace QuaraNo.Orm
{
	/// <summary>
	/// Joins a table to the query on a condition.
	/// </summary>
	public class Join : IQueryConditionJoin
	{
		public Join(JoinType type, iMetaDataTable table, ICondition condition)
		{
			Type = type;
			Table = table;
			Condition = condition;
		}

		public JoinType Type { get; }

		public iMetaDataTable Table { get; }

		public ICondition Condition { get; }

		/// <summary>
		/// The condition is cloned, the table is shared.
		/// </summary>
		public IQueryJoin Clone() => new Join(Type, Table, Condition?.Clone()!);
	}
}

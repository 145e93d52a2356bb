/*
 * Writes one query's SELECT, COUNT, UPDATE or DELETE text into its own MySqlCommand. The
 * MySqlStatement shares that command, so parameter values land on the same command the text is
 * written to. Select also fills Labels, which Rows later uses to key each column by its field.
 * Joins are added for select and update. WHERE text comes from the statement after any rewrite to
 * an alias table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MySqlConnector;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm.MySql
{
	/// <summary>
	/// Builds the SELECT, UPDATE and DELETE text of a query into one command. Conditions of a query
	/// whose only table is an alias table are rewritten to that alias.
	/// </summary>
	public class MySqlQueryCommand : ProviderCommandBase
	{
		private readonly MySqlStatement _statement;

		public MySqlQueryCommand(iDBProvider provider)
		{
			Command = new MySqlCommand();
			// The statement is bound to Command, so parameters it creates end up on the command
			// that runs this text.
			_statement = new MySqlStatement(provider, Command);
		}

		public MySqlCommand Command { get; }

		/// <summary>
		/// Column label of every selected field, each label unique.
		/// </summary>
		public Dictionary<string, iMetaDataField> Labels { get; } = new Dictionary<string, iMetaDataField>();

		/// <summary>
		/// Selects the given fields, or the query's own fields when none are given.
		/// </summary>
		public MySqlQueryCommand Select(Query query, List<iMetaDataField>? fields = null)
		{
			// When no field list is passed, the query's own fields are selected.
			fields ??= query.Fields.ToList();
			var sql = new StringBuilder("SELECT ");
			// One field with Distinct aggregation makes the whole select DISTINCT.
			if (fields.Any(f => f is MetaDataFieldWithAggregation { Aggregation: FieldAggregation.Distinct }))
				sql.Append("DISTINCT ");
			sql.Append(string.Join(", ", fields.Select(f => _statement.Expression(f) + " AS " + MySqlStatement.Quote(AddLabel(f)))));
			sql.Append(" FROM ").Append(MySqlStatement.TableReference(query.Table!));
			AppendJoins(sql, query);
			AppendWhere(sql, query);

			var groups = query.GroupBy.ToList()
				.SelectMany(g => g.field != null ? new[] { _statement.Expression(g.field) } : g.clauses!.Select(Clause))
				.ToList();
			if (groups.Count > 0)
				sql.Append(" GROUP BY ").Append(string.Join(", ", groups));

			if (query.OrderBy.Count > 0)
				sql.Append(" ORDER BY ").Append(string.Join(", ", query.OrderBy.Select(o => _statement.Expression(o.Key) + (o.Value == OrderByDirection.Desc ? " DESC" : " ASC"))));

			if (query.Limit.MaxRows > 0 || query.Limit.StartRow > 0)
			{
				// MySQL needs LIMIT before OFFSET, so an offset without a maximum uses
				// ulong.MaxValue as the limit. Example: StartRow 20 with MaxRows 0 gives LIMIT for
				// that maximum with OFFSET 20.
				sql.Append(" LIMIT ").Append(query.Limit.MaxRows > 0 ? _statement.Parameter(query.Limit.MaxRows) : _statement.Parameter(ulong.MaxValue));
				if (query.Limit.StartRow > 0)
					sql.Append(" OFFSET ").Append(_statement.Parameter(query.Limit.StartRow));
			}

			Command.CommandText = sql.ToString();
			return this;
		}

		/// <summary>
		/// Counts the rows the query selects.
		/// </summary>
		public MySqlQueryCommand Count(Query query)
		{
			Select(query);
			// The full select, including limits and grouping, becomes a derived table, and MySQL
			// requires the alias on it. Labels are filled as a side effect.
			Command.CommandText = $"SELECT COUNT(*) FROM ({Command.CommandText}) AS counted";
			return this;
		}

		/// <summary>
		/// Sets each value of the collection on the rows the query matches.
		/// </summary>
		public MySqlQueryCommand Update(Query query, FieldValueCollection values)
		{
			var sql = new StringBuilder("UPDATE ").Append(MySqlStatement.TableReference(query.Table!));
			AppendJoins(sql, query);
			var assignments = new List<string>();
			foreach (FieldValue value in values)
				assignments.Add(_statement.Expression(value.MetaData) + " = " + _statement.Value(value));
			sql.Append(" SET ").Append(string.Join(", ", assignments));
			AppendWhere(sql, query);
			Command.CommandText = sql.ToString();
			return this;
		}

		public MySqlQueryCommand Delete(Query query)
		{
			// The quoted table name before FROM names the table rows are deleted from, while
			// TableReference after FROM may also carry an alias.
			var sql = new StringBuilder("DELETE ").Append(MySqlStatement.Quote(query.Table!.Name))
				.Append(" FROM ").Append(MySqlStatement.TableReference(query.Table));
			AppendWhere(sql, query);
			Command.CommandText = sql.ToString();
			return this;
		}

		private string AddLabel(iMetaDataField field)
		{
			string label = MySqlStatement.Label(field);
			// Repeated labels get a suffix. Example: a second field labeled name becomes name~2
			// and a third becomes name~3.
			for (int i = 2; Labels.ContainsKey(label); i++)
				label = MySqlStatement.Label(field) + "~" + i;
			Labels.Add(label, field);
			return label;
		}

		private string Clause(object clause) => clause switch
		{
			iEntityField entityField => _statement.Expression(entityField.Field),
			iMetaDataField field => _statement.Expression(field),
			_ => clause.ToString()!,
		};

		private void AppendJoins(StringBuilder sql, Query query)
		{
			foreach (var join in query.Parameters.Joins.OfType<IQueryConditionJoin>())
			{
				// Any join type other than Left or Right is written as INNER JOIN.
				sql.Append(join.Type == JoinType.Left ? " LEFT JOIN " : join.Type == JoinType.Right ? " RIGHT JOIN " : " INNER JOIN ")
					.Append(MySqlStatement.TableReference(join.Table))
					.Append(" ON ").Append(_statement.Where(join.Condition));
			}
		}

		private void AppendWhere(StringBuilder sql, Query query)
		{
			ICondition? conditions = query.Conditions;
			// The rewrite to the alias happens only when the query has no joins.
			if (query.Table is MetaDataAliasTable alias && query.Parameters.Joins.Count == 0)
				conditions = RewriteConditionsToAliasTable(query.Conditions, alias);
			string where = _statement.Where(conditions);
			if (where.Length > 0)
				sql.Append(" WHERE ").Append(where);
		}
	}
}

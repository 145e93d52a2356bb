/*
 * Runs inserts, updates, deletes, selects, counts and recursive lookups against MySQL or MariaDB.
 * It builds the statement text with MySqlQueryCommand or MySqlStatement and sends every command
 * through Prepare. Prepare attaches the connection, any transaction that TransactionStart recorded
 * for that connection, and the timeouts. Writes go through Execute, which reports success, the SQL
 * and the affected rows in a ProviderResult instead of throwing. Reads go through Rows, which
 * streams label-keyed dictionaries that later become entities, projections or single values. A
 * transaction must be started on a connection before commands on that connection join it, and it
 * ends with TransactionCommit or TransactionRollback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using MySqlConnector;
using QuaraNo.Common;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm.MySql
{
	/// <summary>
	/// Provider for MySQL and MariaDB databases, made from provider settings whose connection string
	/// names the database.
	/// </summary>
	public partial class MySqlProvider : ProviderBase, iDBProvider, iDBProviderIndexes, iDBProviderIndexHandler, iDBProviderDataReaderHandler
	{
		/// <summary>
		/// Holds the open transaction of each connection. Being weakly keyed, an entry does not
		/// keep a dropped connection alive.
		/// </summary>
		private readonly ConditionalWeakTable<IDbConnection, MySqlTransaction> _transactions = new ConditionalWeakTable<IDbConnection, MySqlTransaction>();

		public MySqlProvider(ProviderSettings settings)
		{
			Settings = settings;
			var builder = new MySqlConnectionStringBuilder(settings.ConnectionString);
			// Only a configured ConnectionTimeout overrides the value already present in the
			// connection string.
			if (settings.ConnectionTimeout is int timeout)
				builder.ConnectionTimeout = (uint)timeout;
			// Lets commands run without the connector checking their Transaction property against
			// the connection's open transaction. Prepare still sets that property whenever one is
			// recorded.
			builder.IgnoreCommandTransaction = true;
			SetConnection(builder.ConnectionString, builder.Database);
		}

		public bool CanHaveMultipleTables => true;

		public iDBProviderIndexes IndexProvider => this;

		public iDBProviderIndexHandler Indexes => this;

		public iMetaDataCollectionProvider MetaDataCollection => _MetaDataCollection ??= new MetaDataCollection();

		#region connection and transactions

		/// <summary>
		/// A new open connection; the caller disposes it.
		/// </summary>
		public IDbConnection DbConnection
		{
			// Every read of this property opens a new physical connection. A failed open disposes
			// the half-made connection and rethrows the error as CantConnectToDatabaseException.
			get
			{
				var connection = new MySqlConnection(ConnectionString);
				try
				{
					connection.Open();
					return connection;
				}
				catch (Exception ex)
				{
					connection.Dispose();
					throw new CantConnectToDatabaseException(ex.Message, ex);
				}
			}
		}

		public ProviderResult TestConnection()
		{
			var result = new ProviderResult(false);
			try
			{
				// Reading DbConnection opens the connection, and the using block closes it at
				// once. Any open failure lands in the catch as a failed result.
				using (DbConnection)
				{
					result.Set(true);
				}
			}
			catch (Exception ex)
			{
				result.Set(ex);
			}
			return result;
		}

		public IDbConnection TransactionStart(IDbConnection conn)
		{
			// The connection must be a MySqlConnection. AddOrUpdate replaces any transaction
			// already recorded for this connection.
			_transactions.AddOrUpdate(conn, ((MySqlConnection)conn).BeginTransaction());
			return conn;
		}

		public ProviderResult TransactionCommit(IDbConnection conn) => EndTransaction(conn, t => t.Commit());

		public ProviderResult TransactionRollback(IDbConnection conn) => EndTransaction(conn, t => t.Rollback());

		private ProviderResult EndTransaction(IDbConnection conn, Action<MySqlTransaction> end)
		{
			var result = new ProviderResult(false);
			// Commit or rollback on a connection without a started transaction returns a failed
			// result rather than throwing.
			if (!_transactions.TryGetValue(conn, out var transaction))
			{
				result.Error = "No transaction on this connection";
				return result;
			}
			// The entry is removed before the transaction ends. Even if Commit throws, later
			// commands on this connection then run outside any transaction.
			_transactions.Remove(conn);
			try
			{
				end(transaction);
				transaction.Dispose();
				result.Set(true);
			}
			catch (Exception ex)
			{
				result.Set(ex);
			}
			return result;
		}

		/// <summary>
		/// Joins the command to the connection, its open transaction and the configured timeouts,
		/// and logs it when DebugSql is set.
		/// </summary>
		protected virtual MySqlCommand Prepare(IDbConnection connection, MySqlCommand command, QueryCommandTimeout commandTimeout)
		{
			command.Connection = (MySqlConnection)connection;
			// Commands join a transaction only when TransactionStart was called with this same
			// connection object.
			if (_transactions.TryGetValue(connection, out var transaction))
				command.Transaction = transaction;
			if (Settings?.CommandTimeout is int timeout)
				command.CommandTimeout = timeout;
			// Runs after the settings timeout, so any timeout it sets for the query wins over the
			// configured one.
			UpdateCommandTimeout(connection, command, commandTimeout);
			if (Settings?.DebugSql == true)
				DebugCommand(command);
			return command;
		}

		private MySqlCommand Command(IDbConnection connection, string sql, params object?[] values)
		{
			var command = new MySqlCommand(sql);
			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue(ParameterSymbol + "p" + i, values[i] ?? DBNull.Value);
			return Prepare(connection, command, QueryCommandTimeout.Default);
		}

		#endregion

		#region writing

		protected override void SqlInsert(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values, ProviderResult result)
		{
			// Defaults are filled in before the column list is built, so fields with defaults are
			// written.
			SetDefaultValues(metaData, values);
			var written = new List<FieldValue>();
			foreach (FieldValue value in values)
			{
				// Null values are left out of the statement, and the database applies the column
				// default. Fields of other tables are left out too.
				if (metaData.Contains(value.MetaData) && !value.isNull)
					written.Add(value);
			}
			var command = new MySqlCommand();
			var statement = new MySqlStatement(this, command);
			command.CommandText = $"INSERT INTO {MySqlStatement.Quote(metaData.Name)} ({string.Join(", ", written.Select(v => MySqlStatement.Quote(v.MetaData.Name)))}) VALUES ({string.Join(", ", written.Select(statement.Value))})";
			Execute(connection, commandTimeout, command, result);

			var key = metaData.PrimaryKey;
			// An automatic key that was null was not written. After a successful insert it takes
			// the generated id, for example 42, and SetDataSourceValue records it as the value
			// from the data source.
			if (result.OK && key != null && key.Automatically && values[key].isNull)
			{
				values[key].Value = command.LastInsertedId;
				SetDataSourceValue(values[key]);
			}
		}

		/// <summary>
		/// Only changed values are written; with none the update succeeds without a round trip.
		/// </summary>
		protected override void SqlUpdate(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values, ProviderResult result)
		{
			var key = metaData.PrimaryKey;
			var changed = new FieldValueCollection();
			foreach (FieldValue value in values)
			{
				// The primary key is never in SET; it only forms the WHERE key = value condition
				// below.
				if (value.IsDirty && metaData.Contains(value.MetaData) && value.MetaData != key)
					changed.SetFieldWithValue(value.MetaData, value.Value);
			}
			// Example: loading a row and changing nothing leaves changed empty, so the call
			// reports success and sends no SQL.
			if (changed.Count == 0)
			{
				result.Set(true);
				return;
			}
			var query = new Query(metaData).AddCondition(new Condition(key, ConditionType.Equal, values[key].Value));
			Execute(connection, commandTimeout, new MySqlQueryCommand(this).Update(query, changed).Command, result);
		}

		public ProviderResult Update(IDbConnection conn, QueryCommandTimeout commandTimeout, iMetaDataTable MetaData, ConditionCollection conditions, FieldValueCollection values)
			=> Update(conn, commandTimeout, new Query(MetaData).AddCondition(conditions), values);

		public ProviderResult Update(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query, FieldValueCollection values)
		{
			var result = new ProviderResult(false);
			Execute(connection, commandTimeout, new MySqlQueryCommand(this).Update(query, values).Command, result);
			if (result.OK)
				(query.Table!.Origin ?? query.Table).SetLastUpdateTime();
			return result;
		}

		public ProviderResult Delete(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaDataTable, ConditionCollection conditions)
			=> Delete(connection, commandTimeout, new Query(metaDataTable).AddCondition(conditions));

		public ProviderResult Delete(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query)
		{
			var result = new ProviderResult(false);
			// Queries with joins are rejected with an error in the result before any SQL is built.
			if (query.Parameters.Joins.Count > 0)
			{
				result.Set(new DeleteDoesNotSupportJoinExpression());
				return result;
			}
			Execute(connection, commandTimeout, new MySqlQueryCommand(this).Delete(query).Command, result);
			if (result.OK)
				(query.Table!.Origin ?? query.Table).SetLastUpdateTime();
			return result;
		}

		/// <summary>
		/// Runs the command and reports the rows it touched; a failure is reported in the result
		/// with the SQL that caused it.
		/// </summary>
		private void Execute(IDbConnection connection, QueryCommandTimeout commandTimeout, MySqlCommand command, ProviderResult result)
		{
			// The SQL is stored before running, so a failed result still carries the statement.
			result.Sql = command.CommandText;
			try
			{
				result.AffectedRows = Prepare(connection, command, commandTimeout).ExecuteNonQuery();
				result.Set(true);
			}
			catch (Exception ex)
			{
				result.Set(ex);
			}
		}

		#endregion

		#region reading

		public IDbCommand CreateSelectCommand(Query query) => new MySqlQueryCommand(this).Select(query).Command;

		/// <summary>
		/// Reads each row of the select as values keyed by the selected fields. SQL NULL becomes
		/// null, and a field with a function gets its value through that function.
		/// </summary>
		protected virtual IEnumerable<Dictionary<iMetaDataField, object?>> Rows(IDbConnection connection, QueryCommandTimeout commandTimeout, MySqlQueryCommand select)
		{
			// This is a lazy iterator. The command runs on first enumeration, and the reader stays
			// open until enumeration finishes or is disposed, which keeps the connection busy
			// meanwhile.
			using var reader = Prepare(connection, select.Command, commandTimeout).ExecuteReader();
			while (reader.Read())
			{
				var values = reader.ToDictionary(select.Labels);
				// The keys are copied first, so the loop does not enumerate the dictionary it
				// writes to.
				foreach (var field in values.Keys.ToList())
				{
					var value = values[field] == DBNull.Value ? null : values[field];
					// A value function also receives null for SQL NULL.
					values[field] = field is iMetaDataFieldValueFunction function ? function.Function(value!) : value;
				}
				yield return values;
			}
		}

		private IEnumerable<T> Entities<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query) where T : iEntity, new()
			=> Rows(connection, commandTimeout, new MySqlQueryCommand(this).Select(query))
				.Select(row => CreateEntity<T>(row.ToDictionary(v => v.Key.NormalizeEntityField(), v => v.Value)));

		public void FetchWithCallback(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query, FetchDelegate fetchCallback)
		{
			int recordNumber = 0;
			// Record numbers start at 0 and count the rows in read order.
			foreach (var row in Rows(connection, commandTimeout, new MySqlQueryCommand(this).Select(query)))
				fetchCallback(recordNumber++, row!);
		}

		public T FetchEntity<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query) where T : iEntity, new()
			=> Entities<T>(connection, commandTimeout, query).FirstOrDefault()!;

		public List<T> FetchCollection<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query) where T : iEntity, new()
			=> Entities<T>(connection, commandTimeout, query).ToList();

		public List<T> FetchProjection<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, EntityProjectorMapping<T> mapping, Query query) where T : new()
			=> Rows(connection, commandTimeout, new MySqlQueryCommand(this).Select(query))
				.Select(row => (T)mapping.FromDictionary(row!))
				.ToList();

		public List<T> FetchListSingleField<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataField imdf, Query query)
			=> Rows(connection, commandTimeout, new MySqlQueryCommand(this).Select(query, new List<iMetaDataField> { imdf }))
				.Select(row => row[imdf].To<T>())
				.ToList();

		public List<T> FetchListSingleField<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, iEntityField entityField, Query query)
			=> FetchListSingleField<T>(connection, commandTimeout, entityField.Field, query);

		public int GetCount(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query)
		{
			var command = Prepare(connection, new MySqlQueryCommand(this).Count(query).Command, commandTimeout);
			// The count is wrapped by MySqlQueryCommand.Count and converted from the scalar result
			// to int.
			return Convert.ToInt32(command.ExecuteScalar());
		}

		/// <summary>
		/// Reads the selected field's column of the current row, converted to the field's type.
		/// </summary>
		public void SetValue(IDataReader datareader, FieldValue fv)
		{
			// The column is found by the same label that MySqlQueryCommand gives the field in a
			// select.
			var value = DbDataReaderExtensions.FixValue(datareader[MySqlStatement.Label(fv.MetaData)]);
			fv.Value = ConvertValue.ConvertTo(GetConversionType(fv.MetaData), value);
		}

		public List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField keyField, iMetaDataField pkField, object keyValue)
			=> RecursiveList<T>(connection, keyField, pkField, keyValue, null!);

		public List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField keyField, iMetaDataField pkField, object keyValue, ICondition additionalCondition)
			=> RecursiveList<T>(connection, keyField, keyField, keyField, pkField, keyValue, additionalCondition);

		public List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue)
			=> RecursiveList<T>(connection, selectedField, keyField, parentField, childField, keyValue, null!);

		/// <summary>
		/// Starts with the rows whose keyField is keyValue, then takes the rows whose parentField is
		/// one of the childField values just read, until no new value turns up. The selectedField of
		/// every row read is collected once.
		/// </summary>
		public List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue, ICondition additionalCondition)
		{
			// Example with selected id, key id, parent parent_id, child id and keyValue 1. The
			// first round queries id IN (1) and collects 1. The next round queries parent_id IN
			// (1) and finds 2 and 3. Then parent_id IN (2,3) runs, and so on. The loop stops when
			// a round yields no id that was not seen before, so cycles in the data end the loop.
			var result = new List<T>();
			var seen = new HashSet<object>();
			var current = new List<object> { keyValue };
			var field = keyField;
			while (current.Count > 0)
			{
				// Every round queries the table that owns keyField. The first round matches on
				// keyField, and later rounds match on parentField.
				var query = new Query(keyField.Parent)
					.AddCondition(new Condition(field, ConditionType.In, current))
					.AddCondition(additionalCondition);
				current = new List<object>();
				foreach (var row in Rows(connection, QueryCommandTimeout.Default, new MySqlQueryCommand(this).Select(query, new List<iMetaDataField> { selectedField, childField })))
				{
					var selected = row[selectedField].To<T>();
					// Duplicates are skipped with a linear Contains on the list, so the order of
					// first appearance is kept.
					if (!result.Contains(selected))
						result.Add(selected);
					var child = row[childField];
					// A null child is never followed, and a child already seen is not queried
					// again.
					if (child != null && seen.Add(child))
						current.Add(child);
				}
				field = parentField;
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Maps each condition type to SQL operator text with its surrounding spaces. Types that
		/// take no operand, such as IS NULL and IS TRUE, have no trailing space. Any other type
		/// throws UnknownConditionTypeException.
		/// </summary>
		public string ConditionTypeToString(ConditionType type) => type switch
		{
			ConditionType.Equal => " = ",
			ConditionType.NotEqual => " <> ",
			ConditionType.Greater => " > ",
			ConditionType.GreaterOrEqual => " >= ",
			ConditionType.Smaller => " < ",
			ConditionType.SmallerOrEqual => " <= ",
			ConditionType.In => " IN ",
			ConditionType.NotIn => " NOT IN ",
			ConditionType.Null => " IS NULL",
			ConditionType.NotNull => " IS NOT NULL",
			ConditionType.Like => " LIKE ",
			ConditionType.RegEx => " REGEXP ",
			ConditionType.NotRegEx => " NOT REGEXP ",
			ConditionType.IsTrue => " IS TRUE",
			ConditionType.IsFalse => " IS FALSE",
			_ => throw new UnknownConditionTypeException(),
		};
	}
}

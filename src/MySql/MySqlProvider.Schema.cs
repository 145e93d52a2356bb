using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;
using QuaraNo.Orm.Exceptions;
using QuaraNo.Orm.MetaData;

namespace QuaraNo.Orm.MySql
{
	/// <summary>
	/// Tables, columns and indexes: read from information_schema, changed with DDL. Every change is
	/// refused while DisableSchemaUpdates is set.
	/// </summary>
	public partial class MySqlProvider
	{
		/// <summary>
		/// Column types by CLR type; strings, enums and automatic values are handled in ColumnType.
		/// </summary>
		private static readonly Dictionary<Type, string> ColumnTypes = new Dictionary<Type, string>
		{
			[typeof(bool)] = "TINYINT(1)",
			[typeof(sbyte)] = "TINYINT",
			[typeof(byte)] = "TINYINT UNSIGNED",
			[typeof(short)] = "SMALLINT",
			[typeof(ushort)] = "SMALLINT UNSIGNED",
			[typeof(int)] = "INT",
			[typeof(uint)] = "INT UNSIGNED",
			[typeof(long)] = "BIGINT",
			[typeof(ulong)] = "BIGINT UNSIGNED",
			[typeof(float)] = "FLOAT",
			[typeof(double)] = "DOUBLE",
			[typeof(decimal)] = "DECIMAL(20,6)",
			[typeof(DateTime)] = "DATETIME",
			[typeof(TimeSpan)] = "TIME",
			[typeof(Guid)] = "CHAR(36)",
			[typeof(byte[])] = "LONGBLOB",
		};

		/// <summary>
		/// Longest text stored as VARCHAR; a longer or unlimited (0) length gives LONGTEXT.
		/// </summary>
		private const ulong MaxVarcharLength = 16383;

		public string[] GetTableNames(IDbConnection conn)
		{
			var names = new List<string>();
			using (var reader = Command(conn, "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() ORDER BY TABLE_NAME").ExecuteReader())
			{
				while (reader.Read())
					names.Add(reader.GetString(0));
			}
			return names.ToArray();
		}

		/// <summary>
		/// Reads the table's columns back as metadata fields; a column type this provider does not
		/// write gets the type OrmUserDefinedField. Throws TableDoesNotExistsException for a table
		/// that is not there.
		/// </summary>
		public iMetaDataTable GetSchema(IDbConnection conn, iMetaDataTable table)
		{
			var result = new MetaDataTable(DatabaseName!, table.Name) { Provider = this };
			const string sql = "SELECT COLUMN_NAME, DATA_TYPE, COLUMN_TYPE, IS_NULLABLE, CHARACTER_MAXIMUM_LENGTH, COLUMN_KEY, EXTRA, COLUMN_DEFAULT"
				+ " FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0 ORDER BY ORDINAL_POSITION";
			using (var reader = Command(conn, sql, table.Name).ExecuteReader())
			{
				while (reader.Read())
				{
					string name = reader.GetString(0);
					string dataType = reader.GetString(1).ToLowerInvariant();
					string columnType = reader.GetString(2).ToLowerInvariant();
					bool notNull = reader.GetString(3) == "NO";
					ulong length = reader.IsDBNull(4) ? 0 : Convert.ToUInt64(reader.GetValue(4));
					string defaultValue = reader.IsDBNull(7) ? string.Empty : reader.GetString(7).ToLowerInvariant();
					bool automatically = reader.GetString(6).Contains("auto_increment") || defaultValue == "uuid()" || defaultValue == "current_timestamp()";

					if (dataType == "enum")
					{
						var values = new EnumContainer();
						values.AddRange(reader.GetString(2).Substring(5, columnType.Length - 6).Split(',').Select(v => v.Trim('\'').Replace("''", "'")));
						result.Add(new MetaDataField(name, typeof(string), notNull, values));
						continue;
					}

					Type type = FieldTypeOf(dataType, columnType, ref length);
					result.Add(new MetaDataField(name, type, length, automatically, notNull, reader.GetString(5) == "PRI", false));
				}
			}
			if (result.Count == 0)
				throw new TableDoesNotExistsException(table.Name);
			return result;
		}

		private static Type FieldTypeOf(string dataType, string columnType, ref ulong length)
		{
			bool unsigned = columnType.Contains("unsigned");
			switch (dataType)
			{
				case "varchar":
					return typeof(string);
				case "char":
					return length == 36 ? typeof(Guid) : typeof(string);
				case "text":
				case "tinytext":
				case "mediumtext":
				case "longtext":
					length = 0;
					return typeof(string);
			}
			length = 0;
			switch (dataType)
			{
				case "tinyint":
					return columnType.StartsWith("tinyint(1)") ? typeof(bool) : unsigned ? typeof(byte) : typeof(sbyte);
				case "smallint":
					return unsigned ? typeof(ushort) : typeof(short);
				case "int":
					return unsigned ? typeof(uint) : typeof(int);
				case "bigint":
					return unsigned ? typeof(ulong) : typeof(long);
				case "float":
					return typeof(float);
				case "double":
					return typeof(double);
				case "decimal":
					return typeof(decimal);
				case "datetime":
				case "date":
				case "timestamp":
					return typeof(DateTime);
				case "time":
					return typeof(TimeSpan);
				case "longblob":
					return typeof(byte[]);
				default:
					return typeof(OrmUserDefinedField);
			}
		}

		/// <summary>
		/// The column definition written for a field, e.g. "`name` VARCHAR(50) NOT NULL".
		/// Automatic integer keys count up, automatic Guid and DateTime columns default to UUID()
		/// and the current time.
		/// </summary>
		protected virtual string ColumnDefinition(iMetaDataField field)
		{
			if (!ValidateFieldNameAllowed(field))
				throw new OrmFieldNameNotAllowedException(field);

			Type type = field.FieldType.NormalizeFieldType();
			string sql;
			if (field.IsEnum)
				sql = "ENUM(" + string.Join(",", field.EnumContainer.Select(v => "'" + v.Replace("'", "''") + "'")) + ")";
			else if (type == typeof(string) || type == typeof(char))
				sql = field.Length > 0 && field.Length <= MaxVarcharLength ? $"VARCHAR({field.Length})" : "LONGTEXT";
			else if (!ColumnTypes.TryGetValue(type, out sql!))
				throw new OrmDataTypeNotImplementedException(type.Name);

			sql = MySqlStatement.Quote(field.Name) + " " + sql + (field.NotNull || field.PrimaryKey ? " NOT NULL" : " NULL");
			if (field.Automatically)
			{
				if (type == typeof(Guid))
					sql += " DEFAULT (UUID())";
				else if (type == typeof(DateTime))
					sql += " DEFAULT CURRENT_TIMESTAMP";
				else if (field.PrimaryKey && type.IsPrimitive && type != typeof(bool))
					sql += " AUTO_INCREMENT";
			}
			return sql;
		}

		private ProviderResult Schema(IDbConnection connection, string sql)
		{
			if (DisableSchemaUpdates)
				throw new NotAllowedToUpdateSchemaException();

			var result = new ProviderResult(false);
			Execute(connection, QueryCommandTimeout.Default, new MySqlCommand(sql), result);
			return result;
		}

		private static string Table(iMetaDataTable table) => MySqlStatement.Quote(table.Name);

		public ProviderResult CreateTableFromMetaData(IDbConnection connection, iMetaDataTable metaData, bool drop)
		{
			var columns = metaData.Select(ColumnDefinition).ToList();
			var keys = metaData.Where(f => f.PrimaryKey).Select(f => MySqlStatement.Quote(f.Name)).ToList();
			if (keys.Count > 0)
				columns.Add("PRIMARY KEY (" + string.Join(", ", keys) + ")");

			if (drop)
			{
				var dropped = Schema(connection, "DROP TABLE IF EXISTS " + Table(metaData));
				if (!dropped.OK)
					return dropped;
			}
			return Schema(connection, $"CREATE TABLE {Table(metaData)} ({string.Join(", ", columns)})");
		}

		public ProviderResult MetaDataAddField(IDbConnection conn, iMetaDataTable mdt, iMetaDataField field)
			=> Schema(conn, $"ALTER TABLE {Table(mdt)} ADD COLUMN {ColumnDefinition(field)}");

		public ProviderResult MetaDataAlterField(IDbConnection connection, iMetaDataTable mdt, iMetaDataField field)
			=> Schema(connection, $"ALTER TABLE {Table(mdt)} MODIFY COLUMN {ColumnDefinition(field)}");

		public ProviderResult MetaDataDropField(IDbConnection conn, iMetaDataTable mdt, iMetaDataField field)
			=> Schema(conn, $"ALTER TABLE {Table(mdt)} DROP COLUMN {MySqlStatement.Quote(field.Name)}");

		public ProviderResult MetaDataDropField(IDbConnection conn, iMetaDataTable mdt, MetaDataFieldCollection fields)
			=> Schema(conn, $"ALTER TABLE {Table(mdt)} " + string.Join(", ", fields.ToList().Select(f => "DROP COLUMN " + MySqlStatement.Quote(f.Name))));

		public ProviderResult MetaDataFieldRename(IDbConnection conn, iMetaDataTable mdt, iMetaDataField field, string newName)
		{
			if (!ValidateFieldNameAllowed(newName))
				throw new OrmFieldNameNotAllowedException(newName);
			return Schema(conn, $"ALTER TABLE {Table(mdt)} RENAME COLUMN {MySqlStatement.Quote(field.Name)} TO {MySqlStatement.Quote(newName)}");
		}

		public ProviderResult DropTable(IDbConnection connection, iMetaDataTable metaData)
		{
			if (metaData.SystemTable)
				throw new DroppingSystemTablesNotAllowedOrmException(metaData);
			return Schema(connection, "DROP TABLE IF EXISTS " + Table(metaData));
		}

		/// <summary>
		/// The database field holds what the source field describes; a longer text column counts as
		/// equal, a shorter one does not. A column that is written just as the source field would be
		/// is equal too (a key is NOT NULL, char is text, only a key counts up, long text is LONGTEXT).
		/// </summary>
		public bool CompareFields(iMetaDataField sourceField, iMetaDataField databaseField)
			=> databaseField.Equal(sourceField) || ColumnDefinition(databaseField) == ColumnDefinition(sourceField);

		/// <summary>
		/// True when the column's type is wider than the requested one, so the difference is kept;
		/// null when the column has the requested type or stores it as text, so its definition is
		/// changed; false when it cannot hold the type.
		/// </summary>
		public bool? AcceptTypeForField(iMetaDataField field, Type requestedType)
		{
			Type current = field.FieldType.NormalizeFieldType();
			Type requested = NormalizeFieldType(requestedType);
			if (current == requested || current == typeof(string))
				return null;
			var wider = new[] { typeof(sbyte), typeof(short), typeof(int), typeof(long) };
			int have = Array.IndexOf(wider, current), want = Array.IndexOf(wider, requested);
			if (have >= 0 && want >= 0)
				return have > want;
			return current == typeof(double) && requested == typeof(float);
		}

		/// <summary>
		/// The type a column written for the requested type is read back as.
		/// </summary>
		public Type NormalizeFieldType(Type requestedType)
		{
			Type type = requestedType.NormalizeFieldType();
			return type == typeof(char) || type.IsEnum ? typeof(string) : type;
		}

		/// <summary>
		/// The table's UPDATE_TIME, or DateTime.MinValue while the database has none.
		/// </summary>
		public DateTime TableModifiedDateTime(IDbConnection conn, iMetaDataTable MetaData)
		{
			var value = Command(conn, "SELECT UPDATE_TIME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0", (MetaData.Origin ?? MetaData).Name).ExecuteScalar();
			return value is DateTime time ? DateTime.SpecifyKind(time, DateTimeKind.Local) : DateTime.MinValue;
		}

		#region indexes

		/// <summary>
		/// Reads the table's indexes with their columns in order, so an unchanged declared index
		/// gives the same hash.
		/// </summary>
		public MetaDataIndexCollection GetIndexes(IDbConnection conn, iMetaDataTable imdt)
		{
			var indexes = new MetaDataIndexCollection();
			const string sql = "SELECT INDEX_NAME, NON_UNIQUE, INDEX_TYPE, COLUMN_NAME FROM information_schema.STATISTICS"
				+ " WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0 ORDER BY INDEX_NAME, SEQ_IN_INDEX";
			using (var reader = Command(conn, sql, imdt.Name).ExecuteReader())
			{
				while (reader.Read())
				{
					string name = reader.GetString(0);
					var index = indexes[name];
					if (index == null)
					{
						index = new MetaDataIndex
						{
							Name = name,
							Type = name == "PRIMARY" ? eMetaDataIndexType.Primary
								: reader.GetString(2) == "FULLTEXT" ? eMetaDataIndexType.Fulltext
								: Convert.ToInt32(reader.GetValue(1)) == 0 ? eMetaDataIndexType.Unique
								: eMetaDataIndexType.Index,
						};
						indexes.Add(index);
					}
					string column = reader.GetString(3);
					index.List.Add(imdt.Contains(column) ? imdt[column] : new MetaDataField(column, typeof(OrmUserDefinedField)));
				}
			}
			return indexes;
		}

		public ProviderResult Add(IDbConnection connection, iMetaDataTable mdt, iMetaDataIndex index)
		{
			string columns = string.Join(", ", index.List.Select(f => MySqlStatement.Quote(f.Name)));
			if (index.Type == eMetaDataIndexType.Primary)
				return Schema(connection, $"ALTER TABLE {Table(mdt)} ADD PRIMARY KEY ({columns})");
			string kind = index.Type == eMetaDataIndexType.Unique ? "UNIQUE " : index.Type == eMetaDataIndexType.Fulltext ? "FULLTEXT " : string.Empty;
			return Schema(connection, $"CREATE {kind}INDEX {MySqlStatement.Quote(index.Name)} ON {Table(mdt)} ({columns})");
		}

		public ProviderResult Drop(IDbConnection conn, iMetaDataTable imdt, iMetaDataIndex index)
			=> Schema(conn, index.Type == eMetaDataIndexType.Primary
				? $"ALTER TABLE {Table(imdt)} DROP PRIMARY KEY"
				: $"DROP INDEX {MySqlStatement.Quote(index.Name)} ON {Table(imdt)}");

		#endregion
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using MySqlConnector;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm.MySql
{
	/// <summary>
	/// Renders the fields, conditions and values of one command as MySQL text. Values are bound as
	/// parameters of the command; names of tables and columns come from the metadata.
	/// </summary>
	public class MySqlStatement : StatementBase
	{
		public MySqlStatement(iDBProvider provider, MySqlCommand command)
		{
			_Provider = provider;
			Command = command;
		}

		public MySqlCommand Command { get; }

		/// <summary>
		/// Enums are bound by name, so they match the values of an ENUM column.
		/// </summary>
		protected override void AddParameter(IDbCommand command, string Parametername, Type type, object Value)
		{
			command.Parameters.Add(new MySqlParameter(Parametername, Value is Enum ? Value.ToString() : Value ?? DBNull.Value));
		}

		/// <summary>
		/// Binds the value under a new parameter name and returns that name.
		/// </summary>
		public string Parameter(object? value)
		{
			string name = _Provider.ParameterSymbol + "par" + NextParameterNumber;
			if (value is FieldValue fieldValue)
				AddParameter(Command, name, fieldValue.MetaData.FieldType, fieldValue);
			else
				AddParameter(Command, name, value?.GetType(), value);
			return name;
		}

		public static string Quote(string name) => "`" + name.Replace("`", "``") + "`";

		/// <summary>
		/// A table as it stands after FROM or JOIN; an alias table reads its origin under its own
		/// name.
		/// </summary>
		public static string TableReference(iMetaDataTable table)
			=> table.Origin != null ? Quote(table.Origin.Name) + " AS " + Quote(table.Name) : Quote(table.Name);

		/// <summary>
		/// The column label a selected field is read under, before it is made unique.
		/// </summary>
		public static string Label(iMetaDataField field) => field switch
		{
			MetaDataFieldWithAggregation a => string.IsNullOrEmpty(a.Alias) ? $"{a.Aggregation}({a.Field.StrongName})" : a.Alias,
			MetaDataFieldWithConversion c => string.IsNullOrEmpty(c.Alias) ? $"{c.Conversion}({c.Field.StrongName})" : c.Alias,
			_ => string.IsNullOrEmpty(field.StrongName) ? "expression" : field.StrongName,
		};

		/// <summary>
		/// A value to write or compare: fields and expressions become SQL, anything else is bound.
		/// </summary>
		public string Value(object? value) => value switch
		{
			iEntityField entityField => Expression(entityField.Field),
			iMetaDataField field => Expression(field),
			FieldValueExpression expression => expression.Expression,
			FieldValue fieldValue when !fieldValue.isNull && (fieldValue.Value is iMetaDataField || fieldValue.Value is FieldValueExpression) => Value(fieldValue.Value),
			_ => Parameter(value),
		};

		public string Expression(iMetaDataField field)
		{
			switch (field)
			{
				case MetaDataFieldWithAggregation aggregation:
					string column = Expression(aggregation.Field);
					if (aggregation.Condition != null)
						column = $"CASE WHEN {Where(aggregation.Condition)} THEN {column} END";
					return aggregation.Aggregation switch
					{
						FieldAggregation.Sum => $"SUM({column})",
						FieldAggregation.Count => $"COUNT({column})",
						FieldAggregation.GroupConcat => $"GROUP_CONCAT({column})",
						FieldAggregation.Min => $"MIN({column})",
						FieldAggregation.Max => $"MAX({column})",
						FieldAggregation.DistinctCount => $"COUNT(DISTINCT {column})",
						FieldAggregation.Year => $"YEAR({column})",
						// DISTINCT belongs to the whole select; the select puts it after SELECT.
						_ => column,
					};
				case MetaDataFieldWithConversion conversion:
					return conversion.Conversion switch
					{
						FieldConversion.Date => $"DATE({Expression(conversion.Field)})",
						FieldConversion.IsNull => $"({Expression(conversion.Field)} IS NULL)",
						_ => $"({Expression(conversion.Field)} IS NOT NULL)",
					};
				case MetaDataExpression expression:
					return expression.ValueExpression;
				case MetaDataCoalesceField coalesce:
					return $"COALESCE({string.Join(", ", coalesce.Fields.Select(Expression))})";
				case MetaDataFieldConditionAlias conditionAlias:
					return $"({Where(conditionAlias.Condition)})";
				case iMetaDataAliasField alias:
					return Expression(alias.AliasedField);
				case SqlExpression sqlExpression:
					return SqlExpressionText(sqlExpression);
				default:
					return field.Parent == null ? Quote(field.Name) : Quote(field.Parent.Name) + "." + Quote(field.Name);
			}
		}

		/// <summary>
		/// Each step adds to what the steps before it built, e.g. IfNull(score, 0).Add(1) gives
		/// "(IFNULL(score, @par0) + @par1)".
		/// </summary>
		protected virtual string SqlExpressionText(SqlExpression expression)
		{
			string text = string.Empty;
			foreach (var item in expression.Items)
			{
				var values = item.Values ?? Array.Empty<object>();
				string step = item switch
				{
					SqlExpression.SqlExpressionIfNull => $"IFNULL({string.Join(", ", values.Select(Value))})",
					SqlExpression.SqlExpressionConcat => $"CONCAT({string.Join(", ", values.Select(Value))})",
					SqlExpression.SqlExpressionNow => "NOW()",
					_ => Value(values.FirstOrDefault()),
				};
				text = text.Length == 0 ? step : $"({text} + {step})";
			}
			return text;
		}

		/// <summary>
		/// The condition as SQL, or an empty string when it holds nothing. Members of a collection
		/// join with AND or OR by their own Where; the first member's link is not used.
		/// </summary>
		public string Where(ICondition? condition)
		{
			switch (condition)
			{
				case null:
					return string.Empty;
				case ConditionCollection collection:
					var builder = new StringBuilder();
					foreach (ICondition item in collection)
					{
						string text = Where(item);
						if (text.Length == 0)
							continue;
						if (builder.Length > 0)
							builder.Append(item.Where == WhereCondition.Or ? " OR " : " AND ");
						builder.Append(text);
					}
					return builder.Length == 0 ? string.Empty : "(" + builder + ")";
				case ConditionFieldEqual fieldEqual:
					return Expression(fieldEqual.MetaDataField) + _Provider.ConditionTypeToString(fieldEqual.ConditionType) + Expression(fieldEqual.MetaDataFieldEqual!);
				case Condition { Value: ConditionValueFieldReference reference } fieldReference:
					return Expression(fieldReference.MetaDataField!) + _Provider.ConditionTypeToString(fieldReference.ConditionType) + Expression(reference.Field!);
				case ConditionExpression expression:
					return expression.Field + _Provider.ConditionTypeToString(expression.ConditionType) + (expression.ConditionNeedsAdditionalValue() ? ConditionValue(expression.ConditionType, expression.Value) : string.Empty);
				case ConditionMatch match:
					return $"MATCH({string.Join(", ", match.MetaDataIndex!.List.Select(Expression))}) AGAINST({Parameter(match.Value)} {match.ModeDescription})";
				default:
					return _ParseCondition(Command, condition, false);
			}
		}

		private string ConditionValue(ConditionType type, object? value)
		{
			if ((type == ConditionType.In || type == ConditionType.NotIn) && value is IEnumerable list && value is not string)
				return "(" + string.Join(",", list.Cast<object>().Select(Parameter)) + ")";
			return Value(value);
		}
	}
}

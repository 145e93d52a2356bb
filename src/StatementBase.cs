/*
 * Base for provider-specific statements. It holds the provider, the metadata table, the values and
 * a per-instance parameter counter. _ParseCondition turns one ICondition into SQL text made of
 * Table.Field, the provider's operator and parameter placeholders, and adds the matching
 * parameters to the command through AddParameter. The object overload of AddParameter throws, so a
 * provider subclass has to override it before any condition with a value can be parsed.
 */
using System;
using System.Data;
using System.Text;
using QuaraNo.Orm;
using QuaraNo.Orm.Exceptions;
using System.Collections.Generic;
using System.Collections;
using QuaraNo.Common;
using System.Linq;

namespace QuaraNo.Orm
{
	public abstract class StatementBase
	{
		protected iDBProvider _Provider;
		protected iMetaDataTable _MetaData;
		protected FieldValueCollection _Values;
		private int _parametercount = 0;

		/// <summary>
		/// Post-increment: each read returns the current number and advances it, so names within
		/// one instance never repeat.
		/// </summary>
		protected int NextParameterNumber
		{
			get
			{
				return this._parametercount++;
			}
		}

		protected string _ParseCondition(IDbCommand cm,ICondition qi,bool ForceCaseInsensitive)
		{
			StringBuilder builder = new StringBuilder();
			iMetaDataField metaDataField = qi.MetaDataField;
			// An expression value is written inline in parentheses without a parameter, and no
			// parameter number is used.
			if (qi.ConditionNeedsAdditionalValue(qi.ConditionType) && qi.Value is ConditionValueExpression)
			{
				builder.Append(metaDataField.Parent.Name).Append(".").Append(metaDataField.Name).Append(_Provider.ConditionTypeToString(qi.ConditionType)).Append("(" + ((ConditionValueExpression)qi.Value).ValueExpression + ")");
				return builder.ToString();
			}
			else
			{
				// A number is reserved here even when the condition needs no value and returns
				// below, so such conditions still advance the counter. With a symbol of @ and a
				// counter at 0, this is @par0.
				string parametername = _Provider.ParameterSymbol + "par" + this.NextParameterNumber.ToString();
				if (ForceCaseInsensitive)
				{
					// Case-insensitive mode wraps both the column and, further down, the parameter
					// in UPPER, and FieldFormat is then ignored.
					builder.Append("UPPER(").Append(metaDataField.Parent.Name).Append(".").Append(metaDataField.Name).Append(")").Append(_Provider.ConditionTypeToString(qi.ConditionType));
				}
				else
				{
					string fieldFormat = null;
					if (qi is Condition && (fieldFormat = ((Condition)qi).FieldFormat) != null)
					{
						// FieldFormat receives "Table.Field" as its {0}.
						builder.Append(string.Format(fieldFormat, string.Format("{0}.{1}", metaDataField.Parent.Name, metaDataField.Name))).Append(_Provider.ConditionTypeToString(qi.ConditionType));
					}
					else
					{
						builder.Append(metaDataField.Parent.Name).Append(".").Append(metaDataField.Name).Append(_Provider.ConditionTypeToString(qi.ConditionType));
					}
				}
				if (!qi.ConditionNeedsAdditionalValue(qi.ConditionType))
				{
					return builder.ToString();
				}
				// In and NotIn produce a parenthesised list with one parameter per element.
				if (qi.ConditionType == ConditionType.In || qi.ConditionType == ConditionType.NotIn)
				{
					builder.Append("(");
					Type valueType = qi.Value.GetType();
					// Only a List<T> is matched here; other IList types fall through to the array
					// or string branch. Each item gets a fresh number, so the one reserved above
					// goes unused: @par0 is skipped, and items get @par1, @par2.
					if (valueType.IsConstructedGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
					{
						int i = 0;
						foreach (object item in (IList)qi.Value)
						{
							if (i++ > 0)
							{
								builder.Append(",");
							}
							parametername = this._Provider.ParameterSymbol + "par" + this.NextParameterNumber.ToString();
							builder.Append(parametername);
							this.AddParameter(cm,parametername, metaDataField.FieldType, item);
						}
					}
					else if (valueType.IsArray && valueType != typeof(string))
					{
						int j = 0;
						foreach (object item in (Array)qi.Value)
						{
							if (j++ > 0)
							{
								builder.Append(",");
							}
							parametername = this._Provider.ParameterSymbol + "par" + this.NextParameterNumber.ToString();
							builder.Append(parametername);
							this.AddParameter(cm,parametername, metaDataField.FieldType, item);
						}
					}
					else
					{
						// Any other value is split on commas, each segment is converted to the
						// field's type through FieldValue, and it is passed to the FieldValue
						// overload, which maps a null to DBNull. The first segment reuses the
						// reserved name, so "1,2,3" becomes (@par0,@par1,@par2).
						int k = 0;
						foreach (string segment in StringExtension.BreakIntoSegments(qi.Value.ToString(),','))
						{
							if (k++ > 0)
							{
								builder.Append(",");
								parametername = this._Provider.ParameterSymbol + "par" + this.NextParameterNumber.ToString();
							}
							builder.Append(parametername);
							FieldValue fieldValue = new FieldValue(metaDataField);
							fieldValue.SetValueAsType(segment);
							this.AddParameter(cm,parametername, metaDataField.FieldType, fieldValue);
						}
					}
					builder.Append(")");
					return builder.ToString();
				}
				if (ForceCaseInsensitive)
				{
					builder.Append("UPPER(").Append(parametername).Append(")");
				}
				else
				{
					string valueFormat = null;
					// ValueFormat receives the parameter name as its {0}, for example to wrap the
					// placeholder in a function.
					if (qi is Condition && (valueFormat = ((Condition)qi).ValueFormat) != null)
					{
						builder.Append(string.Format(valueFormat, parametername));
					}
					else
					{
						builder.Append(parametername);
					}
				}
				// The single value is passed as given to the object overload, without FieldValue
				// conversion.
				this.AddParameter(cm,parametername, metaDataField.FieldType, qi.Value);
				return builder.ToString();
			}
		}

		/// <summary>
		/// Converts a null FieldValue to DBNull.Value before the provider sees it.
		/// </summary>
		protected virtual void AddParameter(IDbCommand command,string Parametername, Type type, FieldValue Value) {
			AddParameter(command, Parametername,type, Value.isNull?DBNull.Value:Value.Value);
		}
		protected virtual void AddParameter(IDbCommand command,string Parametername,Type type,object Value)
		{
			throw new System.NotImplementedException("Please override the AddParameter methods with custom provider code");
		}



	}
}

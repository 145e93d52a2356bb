/*
 * Compares a raw expression string against a value. When built from a field, it stores the field's
 * StrongName at construction, so only the string is kept and no field object is reported back.
 */
namespace QuaraNo.Orm
{
	
	public class ConditionExpression : ConditionBase, ICondition
	{
		private string? _field;
		private object? _Value;

		public ConditionExpression() { }

		public ConditionExpression(string expr, ConditionType Condition, object? Value)
		{
			_field = expr;
			_Condition = Condition;
			_Value = Value;
		}

		public ConditionExpression(iMetaDataField field, ConditionType Condition, object? Value)
		{
			// The name is copied once, so later changes to the field object are not seen.
			_field = field.StrongName;
			_Condition = Condition;
			_Value = Value;
		}

		public iMetaDataField? MetaDataField
		{
			// Reads always give null; writing a field stores its StrongName in Field instead.
			get => null;
			set => _field = value.StrongName;
		}

		public string? Field
		{
			get => _field;
			set => _field = value;
		}

		public object? Value
		{
			get => _Value;
			set => _Value = value;
		}

		/// <summary>
		/// Copies Field, type, value and the Where link.
		/// </summary>
		public ICondition Clone()
		{
			return new ConditionExpression()
			{
				Field = Field,
				ConditionType = this.ConditionType,
				Value = Value,
				Where = Where
			};
		}

	}
}

/*
 * Represents one field test (field, comparison type, optional value and formats) that can be
 * combined into a ConditionCollection with & and |. Values that implement iConditionActiveValue
 * are stored as they are and evaluated on every read of Value. Clone keeps such values live
 * instead of fixing today's result.
 */
using System;

namespace QuaraNo.Orm
{
	
	public class Condition : ConditionBase, ICondition
	{

		private iMetaDataField? _field;
		private object? _Value;
		private string? _FieldFormat;
		private string? _ValueFormat;

		public Condition() { }

		public Condition(WhereCondition @where, iMetaDataField Field, ConditionType Condition)
		{
			_field = Field;
			_Condition = Condition;
			_Value = Value;
			Where = @where;
		}

		public Condition(WhereCondition @where, iMetaDataField Field, ConditionType Condition, object? Value)
		{
			_field = Field;
			_Condition = Condition;
			_Value = Value;
			Where = @where;
		}

		public Condition(iMetaDataField Field, ConditionType Condition)
		{
			_field = Field;
			_Condition = Condition;
			_Value = Value;
		}

		public Condition(iMetaDataField Field, ConditionType Condition, object? Value)
		{
			_field = Field;
			_Condition = Condition;
			_Value = Value;
		}

		/// <summary>
		/// Both conditions are added with their own Where unchanged, because Add(ICondition) does
		/// not touch Where.
		/// </summary>
		public static ConditionCollection operator &(Condition condition1, ICondition condition2)
		{
			var conds = new ConditionCollection();

			conds.Add(condition1);
			conds.Add(condition2);

			return conds;
		}

		/// <summary>
		/// When obj is not an ICondition it is dropped, and the result holds only condition1.
		/// </summary>
		public static ConditionCollection operator &(Condition condition1, Object obj)
		{
			var conds = new ConditionCollection();

			conds.Add(condition1);
			if (obj is ICondition a)
				conds.Add(a);

			return conds;
		}

		/// <summary>
		/// AddWithOr sets condition2.Where to Or on the object passed in, so the right operand is
		/// changed, not copied.
		/// </summary>
		public static ConditionCollection operator |(Condition condition1, ICondition condition2)
		{
			var conds = new ConditionCollection();

			conds.Add(condition1);
			conds.AddWithOr(condition2);

			return conds;
		}

		public static ConditionCollection operator |(Condition condition1, Object obj)
		{
			var conds = new ConditionCollection();

			conds.Add(condition1);
			if (obj is ICondition a)
			{
				conds.AddWithOr(a);
			}

			return conds;
		}

		public virtual iMetaDataField? MetaDataField
		{
			get => _field;
			set => _field = value;
		}

		public object? Value
		{
			// An active value is evaluated on each read, so two reads of a DateTimeNow value can
			// differ.
			get => (_Value != null && (_Value is iConditionActiveValue))
						? ((iConditionActiveValue)_Value).Value
						: _Value;

			set => _Value = value;

		}

		public string? FieldFormat
		{
			get => _FieldFormat;
			set => _FieldFormat = value;
		}

		public string? ValueFormat
		{
			get => _ValueFormat;
			set => _ValueFormat = value;
		}

		public ICondition Clone()
		{
			Condition condition = new Condition();
			condition.Where = Where;
			condition.ConditionType = this.ConditionType;
			condition.MetaDataField = this.MetaDataField;
			condition.FieldFormat = FieldFormat;
			condition.ValueFormat = ValueFormat;
			// An active value is cloned rather than read, so the copy keeps computing its value at
			// read time.
			if (_Value != null && (_Value is iConditionActiveValue))
			{
				condition.Value = ((iConditionActiveValue)_Value).Clone();
			}
			else
			{
				// Any other value is shared by reference with the original.
				condition.Value = Value;
			}

			return condition;
		}

	}
}

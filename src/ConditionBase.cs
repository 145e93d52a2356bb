/*
 * Holds the state shared by all condition kinds: the Where link that joins a condition to the one
 * before it, and the comparison type. It also decides whether a comparison type needs a value
 * operand.
 */
using System;

namespace QuaraNo.Orm
{
	
	public abstract class ConditionBase
	{

		public class MissingConditionTypeException : Exception
		{
			public MissingConditionTypeException() : base() { }

			public MissingConditionTypeException(ConditionType condition) : base(string.Format("Unhandled condition '{0}'", condition)) { }

		}

		/// <summary>
		/// Protected so that derived constructors can set the link and the type directly.
		/// </summary>
		protected WhereCondition _where;
		protected ConditionType _Condition;

		public ConditionBase() { }

		public ConditionType ConditionType
		{
			get => _Condition;
			set => _Condition = value;
		}

		public WhereCondition Where
		{
			get => _where;
			set => _where = value;
		}

		public bool ConditionNeedsAdditionalValue()
			=> ConditionNeedsAdditionalValue(_Condition);

		public bool ConditionNeedsAdditionalValue(ConditionType condition)
		{
			// Comparisons that take an operand return true; the null and boolean tests return
			// false.
			switch (condition)
			{
				case ConditionType.Equal:
				case ConditionType.NotEqual:
				case ConditionType.Greater:
				case ConditionType.GreaterOrEqual:
				case ConditionType.Smaller:
				case ConditionType.SmallerOrEqual:
				case ConditionType.In:
				case ConditionType.NotIn:
				case ConditionType.Like:
					return true;
				case ConditionType.Null:
				case ConditionType.NotNull:
				case ConditionType.IsTrue:
				case ConditionType.IsFalse:
					return false;
				// Any other ConditionType value throws, so a new enum member must be listed here
				// before it can be used.
				default:
					throw new MissingConditionTypeException(condition);
			}
		}
	}
}

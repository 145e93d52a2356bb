/*
 * Compares two fields with each other rather than a field with a value, with equality as the
 * default. It reports no value and never asks for one.
 */
namespace QuaraNo.Orm
{
	
	public class ConditionFieldEqual : Condition, ICondition
	{

		private iMetaDataField? _mdf1;
		private iMetaDataField? _mdf2;

		public ConditionFieldEqual()
		{
			this.ConditionType = ConditionType.Equal;
		}

		public ConditionFieldEqual(WhereCondition @where, iMetaDataField imdf1, iMetaDataField imdf2)
		{
			_mdf1 = imdf1;
			_mdf2 = imdf2;
			ConditionType = ConditionType.Equal;
			Where = @where;
		}
		

		public ConditionFieldEqual(iMetaDataField imdf1, iMetaDataField imdf2)
		{
			_mdf1 = imdf1;
			_mdf2 = imdf2;
			ConditionType = ConditionType.Equal;
		}

		/// <summary>
		/// Passing equal as false gives NotEqual.
		/// </summary>
		public ConditionFieldEqual(iMetaDataField imdf1, bool equal, iMetaDataField imdf2)
		{
			_mdf1 = imdf1;
			_mdf2 = imdf2;
			ConditionType = equal ? ConditionType.Equal : ConditionType.NotEqual;
		}

		public ConditionFieldEqual(iMetaDataField imdf1, ConditionType condition, iMetaDataField imdf2)
		{
			_mdf1 = imdf1;
			_mdf2 = imdf2;
			ConditionType = condition;
		}

		/// <summary>
		/// Returns the first field only; the second is read through MetaDataFieldEqual.
		/// </summary>
		public override iMetaDataField MetaDataField => _mdf1;

		public iMetaDataField? MetaDataFieldEqual => _mdf2;

		// no value is allowed in this condition
		public new object? Value => null;

		// no value is allowed in this condition
		public new bool ConditionNeedsAdditionalValue() => false;

		// no value is allowed in this condition
		public new bool ConditionNeedsAdditionalValue(ConditionType condition) => false;

		/// <summary>
		/// ICondition is listed again on this class, so calls through ICondition reach this Clone.
		/// A variable typed as Condition still reaches the base Clone and the base Value.
		/// </summary>
		public new ICondition Clone() => new ConditionFieldEqual(_mdf1, _mdf2)
		{
			ConditionType = ConditionType,
			Where = Where
		};
	}
}

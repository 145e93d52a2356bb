/*
 * Tests a value against an index instead of a single field, with an optional mode description. It
 * reports no field and ignores any field that is set.
 */
namespace QuaraNo.Orm
{
	
	public class ConditionMatch : ConditionBase, ICondition
	{

		private iMetaDataIndex? _index;
		private object? _Value;
		/// <summary>
		/// The mode starts as an empty string, not null.
		/// </summary>
		private string? _mode = string.Empty;

		public ConditionMatch() { }

		public ConditionMatch(WhereCondition @where, iMetaDataIndex index)
		{
			_index = index;
			_Value = Value;
			Where = @where;
		}

		public ConditionMatch(WhereCondition @where, iMetaDataIndex index, object Value)
		{
			_index = index;
			_Value = Value;
			Where = @where;
		}

		public iMetaDataField? MetaDataField
		{
			get => null;
			// The setter discards the value, so Clone's copy of MetaDataField has no effect.
			set { }
		}

		public iMetaDataIndex? MetaDataIndex
		{
			get => _index;
			set => _index = value;
		}

		public string? ModeDescription
		{
			get => _mode;
			set => _mode = value;
		}

		public object? Value
		{
			get => _Value;
			set => _Value = value;
		}

		public ICondition Clone()
		{
			// Index and value are shared with the original, not copied.
			return new ConditionMatch()
			{
				MetaDataField = this.MetaDataField,
				MetaDataIndex = this.MetaDataIndex,
				Where = Where,
				Value = Value,
				ModeDescription = ModeDescription
			};
		}

	}
}

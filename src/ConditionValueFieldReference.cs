/*
 * Wraps a field used as a condition value, so a comparison can point at another field. The field
 * can be set later and may be null.
 */
namespace QuaraNo.Orm
{
	
	public class ConditionValueFieldReference : iConditionValue
	{
		private iMetaDataField? _field;

		public ConditionValueFieldReference() { }

		public ConditionValueFieldReference(iMetaDataField Field)
		{
			_field = Field;
		}

		public iMetaDataField? Field
		{
			get => _field;
			set => _field = value;
		}

	}
}

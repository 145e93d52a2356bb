/*
 * Unwraps a field that carries an aggregation to the plain field beneath it; any other field is
 * returned as it is.
 */
namespace QuaraNo.Orm
{

	public static class MetaDataFieldExtensions
	{

		public static iMetaDataField NormalizeEntityField(this iMetaDataField field)
			=> field is MetaDataFieldWithAggregation mdfa
				? mdfa.Field
				: field;

	}

}

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// Thrown when the unique values of a row match more than one object already built.
    /// </summary>
    public class EntityProjectorUniqueValueException : OrmException
    {
        public EntityProjectorUniqueValueException(IEnumerable<object> output, IEnumerable<PropertyRelation> propertyRelations, Dictionary<iMetaDataField, object> values, IEnumerable<PropertyRelation> uniqueRelations, IEnumerable<object> matches)
            : base($"{matches.Count()} objects match the unique values {string.Join(", ", uniqueRelations.Select(r => r.Property?.Name))}")
        {
        }
    }
}

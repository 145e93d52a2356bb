/*
 * Builds a new T with its parameterless constructor and fills it from a field-to-value dictionary.
 */
using QuaraNo.Orm.MetaData;

namespace QuaraNo.Orm.Entities;

public static class EntityExtensions
{
    public static T AsEntity<T>(this Dictionary<iMetaDataField,object?> values)
        where T: iEntity
    {
        T entity = Activator.CreateInstance<T>();
        entity.SetValues(values);
        return entity;
    }
}

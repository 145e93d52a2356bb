/*
 * Reads values from a field-keyed dictionary, raw or converted to T, and deletes a sequence of
 * entities through an EntityHelper.
 */
using System.Collections;
using QuaraNo.Orm.MetaData;

namespace QuaraNo.Orm.Entities;

public static class EntityHelperExtensions
{
    
    /// <summary>
    /// Indexes the dictionary directly, so a field absent from values throws KeyNotFoundException
    /// rather than yielding null.
    /// </summary>
    public static object? ByField(this Dictionary<iMetaDataField,object?> values, iEntityField entityField)
    => values[entityField.Field];

    public static T? ByField<T>(this Dictionary<iMetaDataField,object?> values, iEntityField entityField)
    => QuaraNo.Common.ConvertValue.To<T>(values[entityField.Field]);

    public static object? ByField(this Dictionary<iMetaDataField,object?> values, iMetaDataField metadataField)
    => values[metadataField];

    public static T? ByField<T>(this Dictionary<iMetaDataField,object?> values, iMetaDataField metadataField)
    => QuaraNo.Common.ConvertValue.To<T>(values[metadataField]);

    public static bool Delete<T>(this EntityHelper entityHelper, IEnumerable<T> entities) where T: iEntity
    {
        if(entities.IsEmpty())
            return false;

        // Every entity is attempted even after a failed delete; the result is true if at least one
        // delete succeeded.
        int deletions = 0;
        foreach(T e in entities)
            if(entityHelper.Delete(e))
                deletions++;

        return deletions > 0;
    }
}

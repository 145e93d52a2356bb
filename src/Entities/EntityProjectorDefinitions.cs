using System.Collections.Generic;
using System.Reflection;
using QuaraNo.Common;

namespace QuaraNo.Orm.Entities
{
    // ------------------------------------------------------------------------
    /// <summary>
    /// How a projection property is filled: a single value, an object or a list.
    /// </summary>
    public enum EntityProjectorProperty
    {
        Value,
        Object,
        ValueList,
        ObjectList,
        Unsupported,
    }
    /// <summary>
    /// 
    /// Container to manage the mapping between the result table(provided by the sql) and the projector
    /// 
    /// Both matching attributes of the projection are required by this object
    /// </summary>
    public interface EntityProjectionFields
    {
        /// <summary>
        /// Fields the projection needs from the result.
        /// </summary>
        List<iMetaDataField> Fields();
    }

    public interface EntityProjectorMapper
    {
        /// <summary>
        /// Copies the property to value mappings for single values and for lists.
        /// </summary>
        void CopyMapping(Dictionary<PropertyInfo, object> mappingFields, Dictionary<List<PropertyInfo>, object> mappingList);

        /// <summary>
        /// Builds the projected object from values keyed by field.
        /// </summary>
        object FromDictionary(System.Collections.Generic.Dictionary<iMetaDataField, object> values);

        /// <summary>
        /// Fields the mapper reads from the result.
        /// </summary>
        List<iMetaDataField> Fields();
    }
}

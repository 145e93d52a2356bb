/*
 * Each Add overload hands a property and a field to the base class's AddProperty and returns the
 * same mapping, so pairs can be chained. The property is named by a string or picked by a lambda
 * such as x => x.Name. The field is either an entity field or a metadata field. FetchProjection
 * later turns each row into a T through this mapping's FromDictionary.
 */
using System;
using System.Linq.Expressions;

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// Maps the properties of T to fields, by property name or by expression, for a projection
    /// fetch.
    /// </summary>
    public class EntityProjectorMapping<T> : EntityProjectorMappingBase<T>
        where T : new()
    {
        public virtual EntityProjectorMapping<T> Add(string property, iEntityField field)
        {
            AddProperty(property, field);
            return this;
        }

        public virtual EntityProjectorMapping<T> Add(string property, iMetaDataField field)
        {
            AddProperty(property, field);
            return this;
        }

        /// <summary>
        /// The lambda overloads give a compile-time check that the property exists on T. The string
        /// overloads accept any name.
        /// </summary>
        public virtual EntityProjectorMapping<T> Add<TProperty>(Expression<Func<T, TProperty>> property, iEntityField field)
        {
            AddProperty(property, field);
            return this;
        }

        public virtual EntityProjectorMapping<T> Add<TProperty>(Expression<Func<T, TProperty>> property, iMetaDataField field)
        {
            AddProperty(property, field);
            return this;
        }
    }
}

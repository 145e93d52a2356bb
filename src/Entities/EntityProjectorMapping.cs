/*
 * Collects mappings from property names to fields in one dictionary keyed by name, then turns them
 * into a flat field list or, for a given model type, into a projection keyed by PropertyInfo. Each
 * Add returns the same instance, so registrations can be chained in one expression.
 */
using System.Collections.Generic;
using System.Reflection;

namespace QuaraNo.Orm.Entities
{
    public class EntityProjectorMapping
    {
        /// <summary>
        /// Values are either iEntityField or iMetaDataField; Dictionary.Add throws on a repeated
        /// name, so each property name can be mapped only once.
        /// </summary>
        protected virtual Dictionary<string, object> _mapping { get; } = new Dictionary<string, object>();

        public virtual EntityProjectorMapping Add(string Property, iEntityField field)
        {
          _mapping.Add(Property, field);

          return this;
        }

        public virtual EntityProjectorMapping Add(string Property, iMetaDataField field)
        {
          _mapping.Add(Property, field);

          return this;
        }

        /// <summary>
        /// Entity fields are unwrapped to their Field, metadata fields are taken as they are, and
        /// the result follows the dictionary's enumeration order.
        /// </summary>
        public virtual List<iMetaDataField> Fields()
        {
          List<iMetaDataField> list = new List<iMetaDataField>();

           foreach (KeyValuePair<string, object> pair in _mapping)
           {
               if(pair.Value is iEntityField)
               {
                   list.Add((pair.Value as iEntityField).Field);
               }
               else if(pair.Value is iMetaDataField)
               {
                   list.Add(pair.Value as iMetaDataField);
               }
           }

          return list;

        }

        /// <summary>
        /// Names that GetProperty cannot find as public properties of T are dropped silently, so a
        /// misspelt name gives a smaller projection instead of an error.
        /// </summary>
        public virtual Dictionary<PropertyInfo, object> GetProjection<T>()
            where T: new()
        {
            var type = typeof(T);
            var dictionary = new Dictionary<PropertyInfo, object>();

            foreach(KeyValuePair<string, object> pair in _mapping)
            {
                var property = type.GetProperty(pair.Key);

                if(property != null)
                {
                    dictionary.Add(property, pair.Value);
                }
            }

            return dictionary;
        }
    }
}

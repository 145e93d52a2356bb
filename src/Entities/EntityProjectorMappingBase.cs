/*
 * Builds model objects of type T from query results according to registered mappings between model
 * properties and database fields. Mappings live in three stores: single properties in _mapping,
 * nested property paths in _mappingList, and computed values in _mappingFunc, filled by the
 * AddProperty overloads, often from lambda selectors that GetPropertyList turns into property
 * paths. Fields gathers every referenced field plus the additional ones. FromDictionary and
 * FromDataReader each create a new model, fill single properties first, then walk nested paths and
 * create missing intermediate objects, and, for dictionaries only, apply computed values last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QuaraNo.Common;
using QuaraNo.Common.Collections;
using QuaraNo.Common.Extensions;

namespace QuaraNo.Orm.Entities
{
    public abstract class EntityProjectorMappingBase<T> : EntityProjectorMapper
        where T : new()
    {
        /// <summary>
        /// Empties all four stores in place; until properties are added again, the From methods
        /// return models that keep their default values.
        /// </summary>
        public virtual void Clear()
        {
            _mapping.Clear();
            _mappingList.Clear();
            _AdditionalFields.Clear();
            _mappingFunc.Clear();
        }
        /// <summary>
        /// A value is an iEntityField, an iMetaDataField, a List of either, or a string name; the
        /// string form is read by SetPropertyValue, but none of the typed AddProperty overloads
        /// store it.
        /// </summary>
        protected virtual Dictionary<PropertyInfo, object> _mapping { get; set; } = new Dictionary<PropertyInfo, object>();
        /// <summary>
        /// Keys are List instances, compared by reference, so two equal paths built separately are
        /// two entries and a lookup with a new equal list never matches.
        /// </summary>
        protected virtual Dictionary<List<PropertyInfo>, object> _mappingList { get; set; } = new Dictionary<List<PropertyInfo>, object>();
        /// <summary>
        /// In this class it is only appended to the result of Fields; no property is filled from it
        /// here.
        /// </summary>
        protected virtual List<iMetaDataField> _AdditionalFields { get; set; } = new List<iMetaDataField>();
        /// <summary>
        /// Each function receives the model built so far and the raw value dictionary; its result
        /// is assigned through the last property of the path. Only FromDictionary applies these.
        /// </summary>
        protected virtual Dictionary<List<PropertyInfo>, Func<T, Dictionary<iMetaDataField, object>, object>> _mappingFunc { get; set; } = new Dictionary<List<PropertyInfo>, Func<T, Dictionary<iMetaDataField, object>, object>>();

        /// <summary>
        /// The result lists single mappings, then nested paths, then additional fields; duplicates
        /// are kept, so a field referenced by two properties appears twice.
        /// </summary>
        public virtual List<iMetaDataField> Fields()
        {
            List<iMetaDataField> list = new List<iMetaDataField>();

            foreach (KeyValuePair<PropertyInfo, object> pair in _mapping)
            {
                AddFields(list, pair.Value);
            }

            foreach (KeyValuePair<List<PropertyInfo>, object> pair in _mappingList)
            {
                AddFields(list, pair.Value);
            }

            if (!_AdditionalFields.IsEmpty())
            {
                list.AddRange(_AdditionalFields);
            }

            return list;
        }

        /// <summary>
        /// Lists are tested before single fields; a string name or any other value adds nothing to
        /// the list.
        /// </summary>
        protected virtual void AddFields(List<iMetaDataField> list, object fieldInfo)
        {
            if (fieldInfo is List<iEntityField>)
            {
                foreach (var field in fieldInfo as List<iEntityField>)
                {
                    list.Add(field.Field);
                }
            }
            else if (fieldInfo is List<iMetaDataField>)
            {
                foreach (var field in fieldInfo as List<iMetaDataField>)
                {
                    list.Add(field);
                }
            }
            else if (fieldInfo is iEntityField)
            {
                list.Add((fieldInfo as iEntityField).Field);
            }
            else if (fieldInfo is iMetaDataField)
            {
                list.Add(fieldInfo as iMetaDataField);
            }
        }

        [Obsolete]
        public virtual void CopyTo(EntityProjectorMapper mapper)
        {
            // Passes only the single and nested mappings to the target; computed mappings and
            // additional fields stay behind.
            mapper.CopyMapping(_mapping, _mappingList);
        }

        /// <summary>
        /// Replaces the stores instead of merging: the dictionaries are new copies, so later
        /// additions here leave the source unchanged, but the path lists and field objects inside
        /// are shared with it. The computed mappings are not touched.
        /// </summary>
        public virtual void CopyMapping(Dictionary<PropertyInfo, object> mappingFields, Dictionary<List<PropertyInfo>, object> mappingList)
        {
            _mapping = new Dictionary<PropertyInfo, object>(mappingFields);
            _mappingList = new Dictionary<List<PropertyInfo>, object>(mappingList);
        }

        public virtual PropertyInfo GetProperty(string property)
        {
            return typeof(T).GetProperty(property);
        }

        /// <summary>
        /// Walks the body from the outer member inwards and pushes each node. Because ToArray on a
        /// stack returns the most recently pushed node first, the result runs from the root: m
        /// =&gt; m.A.B.C gives [A, B, C]. Method-call nodes are passed through via their target
        /// object, the first argument of an extension method, but are left out of the result. The
        /// walk stops at the parameter, at a static member or at any node that is neither a call
        /// nor a member access.
        /// </summary>
        public virtual List<PropertyInfo> GetPropertyList<TProperty>(Expression<Func<T, TProperty>> expression)
        {
          Stack<object> s = new Stack<object>();

          Expression e = expression.Body;
          // A body that is the parameter itself, m => m, stops at once and gives an empty list,
          // and so does a value type boxed to object, which puts a Convert node on top.
          while (e != null && (e.NodeType == ExpressionType.Call || e.NodeType == ExpressionType.MemberAccess))
          {
            s.Push(e);
            if (s.Peek() is MemberExpression)
            {
              e = (e as MemberExpression).Expression;
            }
            else if (s.Peek() is MethodCallExpression)
            {
              // For m => m.Items.First().Name, First is a static extension method with no Object,
              // so the walk continues through its first argument m.Items and gives [Items, Name].
              e = (e as MethodCallExpression).Object ?? (e as MethodCallExpression).Arguments.FirstOrDefault();
            }
          }

          return s.ToArray().Where(e => e is MemberExpression).Cast<MemberExpression>().Select(e => e.Member as PropertyInfo).ToList();
        }

        /// <summary>
        /// Walks every property except the last, creating and storing a missing object through its
        /// parameterless constructor, and returns the last property together with the object that
        /// owns it. When a step reaches an IList, the walk goes into its first item and adds a new
        /// item if the list is empty: for the path [Orders, Total] with an empty List&lt;Order&gt;,
        /// a new Order is added and (Total, that Order) is returned.
        /// </summary>
        public virtual (PropertyInfo property, object model) FindChildProperty(List<PropertyInfo> propertyList, T model)
        {
          object o = model;
          // For a path with one property, Take yields nothing and the model itself is returned; an
          // empty path makes Last throw.
          foreach (PropertyInfo property in propertyList.Take(propertyList.Count - 1))
          {
            var v = property.GetValue(o);

            if (v == null)
            {
              // The property type must be concrete and have a parameterless constructor, otherwise
              // Activator throws.
              v = Activator.CreateInstance(property.PropertyType);
              property.SetValue(o, v);
            }

            if(v.GetType().HasInterface(typeof(IList)))
            {
                var listType = v.GetType();
                IList list = (IList)v;
                // Only the first item is used; any further items in the list are never reached.
                v = list.Count > 0 ? list[0] : null;
                if (v == null)
                {
                    // Is it a List<T>?
                    if (listType.IsGenericType && listType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        v = Activator.CreateInstance(listType.GetGenericArguments()[0]);
                        list.Add(v);
                    }
                    // Is it derived from List<T>?
                    else if (listType.BaseType.IsGenericType &&
                       listType.BaseType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        v = Activator.CreateInstance(listType.BaseType.GetGenericArguments()[0]);
                        list.Add(v);
                    }
                    else
                    {
                        // Any other empty IList, such as an empty array, cannot be grown here and
                        // throws.
                        throw new NotImplementedException();
                    }
                }
            }

            o = v;
          }

          return (propertyList.Last(), o);
        }

        /// <summary>
        /// Looks up the value of the mapped field in the row dictionary, matching keys with ==,
        /// which compares interface references, instead of using the dictionary's own lookup. For
        /// lists, the first candidate in list order whose value is neither null nor DBNull wins, so
        /// later candidates act as fallbacks. A single field assigns whatever value it finds,
        /// DBNull included, and leaves its handling to ConvertValue. If nothing matches, the
        /// property keeps its current value.
        /// </summary>
        protected virtual void SetPropertyValue(object model, PropertyInfo propertyInfo, object field, Dictionary<iMetaDataField, object> values)
        {
            if (field is List<iEntityField>)
            {
                foreach (var entityField in field as List<iEntityField>)
                {
                  var fieldKey = values.Keys.FirstOrDefault(m => m == entityField.Field);

                  if (fieldKey != null)
                  {
                      var value = values[fieldKey];
                      if (value is not null && value != DBNull.Value)
                      {
                        SettingsPropertyValue(model, propertyInfo, value);
                        return;
                      }
                  }
                }
            }
            else if(field is List<iMetaDataField>)
            {
                foreach (var imdf in field as List<iMetaDataField>)
                {
                    var fieldKey = values.Keys.FirstOrDefault(m => m == imdf);
                    if(fieldKey != null)
                    {
                        var value = values[fieldKey];
                        if(value is not null && value != DBNull.Value)
                        {
                            SettingsPropertyValue(model, propertyInfo, value);
                            return;
                        }
                    }
                }
            }
            else if (field is iEntityField)
            {
              var fieldKey = values.Keys.FirstOrDefault(m => m == (field as iEntityField).Field);
              if (fieldKey != null)
              {
                  SettingsPropertyValue(model, propertyInfo, values[fieldKey]);
                  return;
              }
            }
            else if (field is iMetaDataField)
            {
              var fieldKey = values.Keys.FirstOrDefault(m => m == (field as iMetaDataField));
              if (fieldKey != null)
              {
                  SettingsPropertyValue(model, propertyInfo, values[fieldKey]);
                  return;
              }
            }
            else if (field is string)
            {
              var fieldName = field as string;
              // A string matches a key by either Name or StrongName; the first matching key in the
              // dictionary's order is used.
              var fieldKey = values.Keys.FirstOrDefault(m => m.Name == fieldName || m.StrongName == fieldName);
              if (fieldKey != null)
              {
                  SettingsPropertyValue(model, propertyInfo, values[fieldKey]);
                  return;
              }
            }
        }

        protected virtual bool IsList(PropertyInfo propertyInfo)
        {
            return propertyInfo.PropertyType.HasInterface(typeof(IList));
        }

        /// <summary>
        /// An IList property collects values instead of holding one: each value is converted to the
        /// first generic argument and appended unless the list already contains an equal item. This
        /// is why repeated rows can build up a list without duplicates. The property type itself
        /// must be generic; an array, such as byte[], takes the value whole.
        /// </summary>
        protected virtual void SettingsPropertyValue(object model, PropertyInfo propertyInfo, object value)
        {
            if (IsList(propertyInfo) && !propertyInfo.PropertyType.IsArray)
            {
                value = ConvertValue.ConvertTo(propertyInfo.PropertyType.GenericTypeArguments[0], value);

                // A value that converts to null adds nothing, and the list is not created for it.
                if (value == null)
                {
                    return;
                }

                if (propertyInfo.GetValue(model) is not IList list)
                {
                    list = Activator.CreateInstance(propertyInfo.PropertyType) as IList;
                    propertyInfo.SetValue(model, list);
                }

                if (!list.Contains(value))
                {
                    list.Add(value);
                }
            }
            else
            {
                propertyInfo.SetValue(model, ConvertValue.ConvertTo(propertyInfo.PropertyType, value), null);
            }
        }

        /// <summary>
        /// The reader form turns each field into a column name through MatchAlias on the alias map;
        /// an empty name means the field is not in the result set. Lists again fall back to the
        /// next candidate on null or DBNull. Unlike the dictionary form, a list property is never
        /// appended to here; the converted value is assigned to it whole.
        /// </summary>
        protected virtual void SetPropertyValue(object model, PropertyInfo propertyInfo, object field, IDataRecord dataReader, Dictionary<string, iMetaDataField> fieldMapping)
        {
            if (field is List<iEntityField>)
            {
                foreach (var entityField in field as List<iEntityField>)
                {
                    var columnName = fieldMapping.MatchAlias(entityField);
                    if (!string.IsNullOrEmpty(columnName))
                    {
                        var value = dataReader[columnName];
                        if(value is not null && value != DBNull.Value)
                        {
                            propertyInfo.SetValue(model, ConvertValue.ConvertTo(propertyInfo.PropertyType, value), null);
                            return;
                        }
                    }
                }
            }
            else if (field is List<iMetaDataField>)
            {
                foreach (var metaField in field as List<iMetaDataField>)
                {
                    var columnName = fieldMapping.MatchAlias(metaField);
                    if(!string.IsNullOrEmpty(columnName))
                    {
                        var value = dataReader[columnName];
                        if(value is not null && value != DBNull.Value)
                        {
                            propertyInfo.SetValue(model, ConvertValue.ConvertTo(propertyInfo.PropertyType, value), null);
                            return;
                        }
                    }
                }
            }
            else if (field is iEntityField)
            {
                var columnName = fieldMapping.MatchAlias(field as iEntityField);
                if(!string.IsNullOrEmpty(columnName))
                {
                    // A single field is read without a DBNull check, so ConvertValue decides what
                    // DBNull becomes.
                    propertyInfo.SetValue(model, ConvertValue.ConvertTo(propertyInfo.PropertyType, dataReader[columnName]), null);
                    return;
                }
            }
            else if (field is iMetaDataField)
            {
                var columnName = fieldMapping.MatchAlias(field as iMetaDataField);
                if(!string.IsNullOrEmpty(columnName))
                {
                    propertyInfo.SetValue(model, ConvertValue.ConvertTo(propertyInfo.PropertyType, dataReader[columnName]), null);
                    return;
                }
            }
            else if (field is string)
            {
                var columnName = fieldMapping.MatchAlias(field as string);
                if(!string.IsNullOrEmpty(columnName))
                {
                    propertyInfo.SetValue(model, ConvertValue.ConvertTo(propertyInfo.PropertyType, dataReader[columnName]), null);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the EntityFieldReference attributes on the property; a property without any of
        /// them cannot be mapped this way.
        /// </summary>
        protected virtual void AddProperty(PropertyInfo property)
        {
          if (property == null)
          {
              throw new NullReferenceException();
          }

          List<EntityFieldReferenceAttribute> attrs = property.EntityFieldReferences();
          if (attrs.IsEmpty())
          {
              throw new Exception("Attribute not found on property " + property.Name);
          }

          // Every attribute is checked before anything is stored, so a property with one
          // incomplete attribute leaves the mapping unchanged.
          foreach (EntityFieldReferenceAttribute attr in attrs.OrderBy(a => a.Priority))
          {
              if (attr.Field == null)
              {
                  throw new Exception("EntityFieldReferenceAttribute is missing its field on property " + property.Name);
              }
          }

          // Several references map to one list, lower Priority values first.
          _mapping.Add(property, attrs.Count == 1 ? attrs.First().Field : attrs.EntityFields());
        }

        /// <summary>
        /// The typed overloads store the field exactly as given. Dictionary.Add throws if the
        /// property is already mapped, so mapping it again needs RemoveProperty first.
        /// </summary>
        protected virtual void AddProperty(PropertyInfo property, List<iEntityField> fields)
        {
          if (property == null)
          {
            throw new NullReferenceException();
          }

          _mapping.Add(property, fields);
        }

        protected virtual void AddProperty(PropertyInfo property, List<iMetaDataField> fields)
        {
          if (property == null)
          {
            throw new NullReferenceException();
          }

          _mapping.Add(property, fields);
        }

        protected virtual void AddProperty(PropertyInfo property, iEntityField field)
        {
          if (property == null)
          {
            throw new NullReferenceException();
          }

          _mapping.Add(property, field);
        }

        protected virtual void AddProperty(PropertyInfo property, iMetaDataField field)
        {
          if (property == null)
          {
            throw new NullReferenceException();
          }

          _mapping.Add(property, field);
        }

        /// <summary>
        /// Without explicit fields, the attributes on the selected property, or on the last
        /// property of a nested path, supply the fields, passed through EntityFields even when
        /// there is only one attribute. A nested path goes to the path store through the object
        /// overload.
        /// </summary>
        protected virtual void AddProperty<TProperty>(Expression<Func<T, TProperty>> propertyExpression)
        {
            List<PropertyInfo> properties = GetPropertyList<TProperty>(propertyExpression);

            if (properties.Count == 1)
            {
                var attrs = properties.First().EntityFieldReferences();

                if (attrs.IsEmpty())
                {
                    throw new Exception("Attribute not found for property " + properties.First().Name);
                }

                AddProperty(properties.First(), attrs.EntityFields());
            }
            else
            {
                var attrs = properties.Last().EntityFieldReferences();

                if (attrs.IsEmpty())
                {
                    throw new Exception("Attribute not found");
                }

                AddProperty(properties, attrs.EntityFields());
            }
        }

        /// <summary>
        /// The path list itself becomes the key and is kept without a copy, so it must not be
        /// changed by the caller afterwards.
        /// </summary>
        protected virtual void AddProperty(List<PropertyInfo> propertyList, object field)
        {
          _mappingList.Add(propertyList, field);
        }

        /// <summary>
        /// Each selector overload splits on path length: one property goes to _mapping, and any
        /// other length goes to _mappingList, including an empty path from m =&gt; m.
        /// </summary>
        protected virtual void AddProperty<TProperty>(Expression<Func<T, TProperty>> property, iEntityField field)
        {
            List<PropertyInfo> properties = GetPropertyList(property);

            if (properties.Count == 1)
            {
                AddProperty(properties.First(), field);
            }
            else
            {
                _mappingList.Add(properties, field);
            }
        }

        protected virtual void AddProperty<TProperty>(Expression<Func<T, TProperty>> property, List<iEntityField> fields)
        {
            List<PropertyInfo> properties = GetPropertyList(property);

            if (properties.Count == 1)
            {
                AddProperty(properties.First(), fields);
            }
            else
            {
                _mappingList.Add(properties, fields);
            }
        }

        protected virtual void AddProperty<TProperty>(Expression<Func<T, TProperty>> property, List<iMetaDataField> fields)
        {
            List<PropertyInfo> properties = GetPropertyList(property);

            if (properties.Count == 1)
            {
                AddProperty(properties.First(), fields);
            }
            else
            {
                _mappingList.Add(properties, fields);
            }
        }

        protected virtual void AddProperty<TProperty>(Expression<Func<T, TProperty>> property, iMetaDataField field)
        {
          List<PropertyInfo> properties = GetPropertyList(property);

          if (properties.Count == 1)
          {
            AddProperty(properties.First(), field);
          }
          else
          {
            _mappingList.Add(properties, field);
          }
        }

        /// <summary>
        /// Computed mappings are kept apart even for a single property, and at least one property
        /// must be selected.
        /// </summary>
        protected virtual void AddProperty<TProperty>(Expression<Func<T, TProperty>> property, Func<T, Dictionary<iMetaDataField, object>, object> function)
        {
            List<PropertyInfo> properties = GetPropertyList(property);

            if(properties.Count == 0)
            {
                throw new Exception("Property not found");
            }

            _mappingFunc.Add(properties, function);
        }

        /// <summary>
        /// GetProperty returns null for an unknown name, and Dictionary.Add then throws on the null
        /// key.
        /// </summary>
        protected virtual void AddProperty(string Property, iEntityField field)
        {
          _mapping.Add(GetProperty(Property), field);
        }

        protected virtual void AddProperty(string Property, iMetaDataField field)
        {
          _mapping.Add(GetProperty(Property), field);
        }

        /// <summary>
        /// Only single-property mappings can be removed: an empty path is ignored, a nested path
        /// throws, and an unmapped property is left as it is.
        /// </summary>
        protected virtual void RemoveProperty<TProperty>(Expression<Func<T, TProperty>> property)
        {
            List<PropertyInfo> properties = GetPropertyList(property);

            if (properties.Count == 1)
            {
                _mapping.Remove(properties.First());
            }
            else if (properties.Count > 1)
            {
                throw new Exception("Remove with child property reference is not supported");
            }
        }

        /// <summary>
        /// Entry point for callers that hold the mapper without knowing T; it builds a plain T.
        /// </summary>
        public virtual object FromDictionary(Dictionary<iMetaDataField, object> dictionary)
        {
            return FromDictionary<T>(dictionary);
        }

        /// <summary>
        /// M lets a caller build a subtype of T from the same mappings, while the result is still
        /// typed as T.
        /// </summary>
        public virtual T FromDictionary<M>(Dictionary<iMetaDataField, object> dictionary)
            where M : T, new()
        {
            M model = new M();

            // Single properties are filled first, nested paths next in order of length, shortest
            // first, and computed values last, so each function sees every value already set.
            foreach (KeyValuePair<PropertyInfo, object> pair in _mapping)
            {
                SetPropertyValue(model, pair.Key, pair.Value, dictionary);
            }

            foreach (KeyValuePair<List<PropertyInfo>, object> pair in _mappingList.OrderBy(m => m.Key.Count))
            {
                var property = FindChildProperty(pair.Key, model);
                SetPropertyValue(property.model, property.property, pair.Value, dictionary);
            }

            foreach (KeyValuePair<List<PropertyInfo>, Func<T, Dictionary<iMetaDataField, object>, object>> pair in _mappingFunc)
            {
                // A null function gives null, which is still assigned to the property.
                object value = pair.Value?.Invoke(model, dictionary);
                var property = FindChildProperty(pair.Key, model);

                // Conversion runs only when the normalized types of the property and the result
                // differ; otherwise the result is assigned as it is.
                if(value != null && property.property.PropertyType.NormalizeFieldType() != value.GetType().NormalizeFieldType())
                {
                    value = ConvertValue.ConvertTo(property.property.PropertyType, value);
                }
                property.property.SetValue(property.model, value);
            }

            return model;
        }

        /// <summary>
        /// Fills single mappings, then nested paths in the order they were registered. Unlike
        /// FromDictionary, the paths do not go into list items, and computed mappings are refused.
        /// </summary>
        public virtual T FromDataReader(IDataRecord dataReader, Dictionary<string, iMetaDataField> fieldMapping)
        {
            T model = new T();

            foreach (KeyValuePair<PropertyInfo, object> pair in _mapping)
            {
                SetPropertyValue(model, pair.Key, pair.Value, dataReader, fieldMapping);
            }

            foreach(KeyValuePair<List<PropertyInfo>, object> pair in _mappingList)
            {
                PropertyInfo lastProperty = null;
                object parent = model;

                // Walks the path from the root, creating each missing object with its
                // parameterless constructor. The value is then set through the last property on
                // the object reached.
                for (int i = 0; i < pair.Key.Count; i++)
                {
                    lastProperty = pair.Key[i];
                    // The loop ends on the last property without reading it, so lastProperty holds
                    // the property to set and parent holds its owner.
                    if (i == pair.Key.Count - 1) break;
                                            
                    var child = lastProperty.GetValue(parent);
                    if(child == null)
                    {
                        child = Activator.CreateInstance(lastProperty.PropertyType);
                        lastProperty.SetValue(parent, child);
                    }
                    parent = child;        
                }

                SetPropertyValue(parent, lastProperty, pair.Value, dataReader, fieldMapping);
            }

            // Any registered computed mapping makes every reader call throw, and it does so after
            // the model has already been filled.
            if (!_mappingFunc.IsEmpty())
            {
                throw new NotImplementedException("FromDataReader with function mapping is not implemented");
            }

            return model;
        }
    }
}

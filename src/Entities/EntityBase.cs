/*
 * Holds one entity's field values in a dictionary keyed by the metadata fields of the table it was
 * built with. Each value keeps a dirty flag and a flag saying whether it came from the data
 * source. Every write goes through AddOrUpdateValue, which rejects fields outside the table. The
 * SetValues and SetValueFromDataSource loaders copy values in and then call ResetDirty, so a
 * freshly loaded entity is clean. IsNew, IsExisting and IsValueFromDatasource are all decided by
 * the primary-key entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using QuaraNo.Common;

namespace QuaraNo.Orm.Entities
{
    public abstract class EntityBase : iEntity
    {
        private iMetaDataTable _metadataTable;
        private Dictionary<iMetaDataField,FieldValue> _values;

        /// <summary>
        /// Every other member dereferences _metadataTable, so a null table is refused at once.
        /// </summary>
        public EntityBase(iMetaDataTable table)
        {
            if (table == null)
            {
                throw new NullReferenceException();
            }
            this._metadataTable = table;
        }

		#region iEntity implementation

		[IgnoreDataMember]
        public virtual object this[iMetaDataField field]
        {
            get
            {
                // An unset field and a field explicitly set to null both read as null here.
                if (this._values != null && this._values.ContainsKey(field))
                {
                    return this._values[field].Value;
                }
                else
                {
                    return null;
                }
            }
            protected set
            {
                UpdateFieldValue(field, value);
            }
        }

        /// <summary>
        /// Unwraps a FieldValue to its inner Value; any other object is returned as given.
        /// </summary>
        protected virtual object NormalizeUpdateValue(object value)
        {
            if (value is FieldValue)
            {
                return ((FieldValue)value).Value;
            }
            return value;
        }

        public virtual bool UpdateFieldValue(iEntityField entityField,object value)
        {
            return AddOrUpdateValue(entityField.Field, value, false).IsDirty;
        }

        public virtual bool UpdateFieldValue(iMetaDataField field, object value)
        {
            return this.AddOrUpdateValue(field, value, false).IsDirty;
        }

        /// <summary>
        /// Creates the dictionary on the first write. A new entry is marked dirty as soon as it is
        /// added, while an existing entry only has its Value replaced. ValueFromDatasource is
        /// overwritten on every call, so the latest write decides it. The stored FieldValue is
        /// returned so callers can read IsDirty.
        /// </summary>
        protected virtual FieldValue AddOrUpdateValue(iMetaDataField field, object value, bool fromDataSource)
        {
            if (!this._metadataTable.Contains(field))
            {
                throw new Exception("Invalid field");
            }
            if (_values == null)
            {
                _values = new Dictionary<iMetaDataField, FieldValue>();
            }
            FieldValue result = null;
            if (!this._values.ContainsKey(field))
            {
                if (!this._metadataTable.Contains(field))
                {
                    throw new Exception("Field " + field.Name + " is not part of this collection");
                }
                result = new FieldValue(field, value);
                result.SetDirty();
                this._values.Add(field, result);
            }
            else
            {
                result = this._values[field];
                result.Value = value;
            }
            result.ValueFromDatasource = fromDataSource;
            return result;
        }

        /// <summary>
        /// A field with no stored value passes null to To&lt;T&gt;.
        /// </summary>
        protected virtual T GetValue<T>(iMetaDataField field)
        {
            return this[field].To<T>();
        }

        #region DirtyState

        [IgnoreDataMember]
        public virtual bool IsDirty
        {
            get
            {
                // FirstOrDefault on a dictionary with no dirty entry yields the default pair,
                // whose Key is null, so the result is true only when at least one stored value is
                // dirty.
                return !(this._values == null ||
                       this._values.Count == 0) &&
                       (this._values.FirstOrDefault(fv => fv.Value.IsDirty).Key != null);
            }
        }

        [IgnoreDataMember]
        public virtual bool IsExisting
        {
            get
            {
                // The primary key must be present and convert to a non-zero uint: a stored key of
                // 42 counts as existing, while 0 does not.
                if (_values == null || _values.Count == 0)
                {
                    return false;
                }
                FieldValue pkData;
                if (!_values.TryGetValue(this._metadataTable.PrimaryKey, out pkData))
                {
                    return false;
                }
                if (pkData == null)
                {
                    return false;
                }
                if (pkData.As<uint>() == 0)
                {
                    return false;
                }
                return true;
            }
        }

        [IgnoreDataMember]
        public virtual bool IsNew
        {
            get
            {
                // An entity stays new until its primary key was written from the data source, so a
                // key assigned in code still counts as new.
                if (_values.IsEmpty())
                {
                    return true;
                }
                FieldValue pkData;
                if (!_values.TryGetValue(this._metadataTable.PrimaryKey, out pkData))
                {
                    return true;
                }
                return pkData == null || !pkData.ValueFromDatasource;
            }
        }

        public virtual bool IsValueFromDatasource
        {
            get
            {
                if (_values.IsEmpty())
                {
                    return false;
                }
                FieldValue pkData;
                if (_values.TryGetValue(this._metadataTable.PrimaryKey,out pkData))
                {
                    if (pkData == null)
                    {
                        return false;
                    }
                    return pkData.ValueFromDatasource;
                }
                return false;
            }
        }
        #endregion

        [IgnoreDataMember]
        public virtual iMetaDataTable MetaDataTable
        {
            get
            {
                return this._metadataTable;
            }
        }

		#endregion

		

        public virtual FieldValueCollection GetFieldValueCollection()
        {
            return this.GetFieldValueCollection(false);
        }

        /// <summary>
        /// Walks the table's fields in table order, not only the stored ones. With dirtyFieldsOnly
        /// set, only dirty stored values are copied. Otherwise every field of the table appears,
        /// and unset fields get a null value.
        /// </summary>
        public virtual FieldValueCollection GetFieldValueCollection(bool dirtyFieldsOnly)
        {
            var collection = new FieldValueCollection();

            foreach (var item in this._metadataTable)
            {
                if(this._values?.ContainsKey(item)??false)
                {
                    var source = this._values[item];
                    if (source.IsDirty || !dirtyFieldsOnly)
                    {
                        var dest = collection[item];
                        dest.Value = source.Value;
                        dest.ValueFromDatasource = source.ValueFromDatasource;
                        dest.SetDirty(source.IsDirty);
                    }
                }else if (!dirtyFieldsOnly)
                {
                    collection[item].Value = null;
                }
            }
            return collection;
        }

        public virtual void ResetDirty()
        {
            if (this._values == null)
            {
                return;
            }
            foreach (var item in this._values)
            {
                item.Value.ResetDirty();
            }
        }

        /// <summary>
        /// After Clear, IsDirty and IsExisting are false until values are written again.
        /// </summary>
        public virtual void Clear()
        {
            this._values = null;
        }

        public virtual bool SetValue(iMetaDataField field, object value)
        {
            return UpdateFieldValue(field, value);
        }

        internal virtual bool SetValueFromDataSource(iMetaDataField field, object value)
        {
            return AddOrUpdateValue(field, value, true).IsDirty;
        }

        /// <summary>
        /// There is no Clear first, so fields the collection lacks keep their current values; every
        /// copied value is flagged as coming from the data source.
        /// </summary>
        public virtual void SetValueFromDataSource(FieldValueCollection collection)
        {
            foreach (var item in this.MetaDataTable)
            {
                var source = collection[item];
                if (source != null)
                {
                    AddOrUpdateValue(item, source.Value, true);
                }
            }
            ResetDirty();
        }

        /// <summary>
        /// Goes through SetValue, so copied values are not flagged as coming from the data source,
        /// and fields the collection lacks are kept.
        /// </summary>
        public virtual void SetValues(FieldValueCollection collection)
        {
            foreach (var item in this.MetaDataTable)
            {
                var source = collection[item];
                if (source != null)
                {
                    SetValue(item, source.Value);
                }
            }
            ResetDirty();
        }
        /// <summary>
        /// Clears first, so fields missing from record.Fields end up unset.
        /// </summary>
        public virtual void SetValues(iWillowDataCollectionRecord record)
        {
            Clear();
            foreach (var item in this.MetaDataTable)
            {
                if (record.Fields.Contains(item))
                {
                    UpdateFieldValue(item, record[item]);
                }
            }
            ResetDirty();
        }

        /// <summary>
        /// Copies every table field, unset ones as null. Afterwards each field has an entry, and
        /// IsNew is true because none is flagged as coming from the data source.
        /// </summary>
        public virtual void SetValues(EntityBase entity)
        {
            Clear();
            foreach (var item in this.MetaDataTable)
            {
                UpdateFieldValue(item, entity[item]);
            }
            ResetDirty();
        }

        /// <summary>
        /// Clears first; keys of values that are not fields of this table are ignored.
        /// </summary>
        public virtual void SetValues(Dictionary<iMetaDataField,object> values)
        {
            Clear();
            foreach (var item in this._metadataTable)
            {
                if (values.ContainsKey(item))
                {
                    UpdateFieldValue(item, values[item]);
                }
            }
            ResetDirty();
        }
    }
}

/*
 * Describes a named field that stands for an ordered list of other fields, taken either directly
 * or from entity fields. Name and StrongName both return the alias. Copies get a new list holding
 * the same field objects, and Equal returns false for any field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    public partial class MetaDataCoalesceField : iMetaDataField
    {
        private List<iMetaDataField> _fields;
        private string _name = string.Empty;

        public MetaDataCoalesceField(string alias, params iEntityField[] fields)
        {
            _name = alias;
            // Only the underlying metadata field of each entity field is kept, in the given order.
            _fields = fields.Select(f => f.Field).ToList();
        }
        public MetaDataCoalesceField(string alias, params iMetaDataField[] fields)
        {
            _name = alias;
            // The array is copied into a new list, so later changes to the caller's array do not
            // change this field's members.
            _fields = new List<iMetaDataField>(fields);
        }
        public MetaDataCoalesceField(string alias, List<iMetaDataField> fields)
        {
            _name = alias;
            // The list is copied as well, so the caller can keep changing its own list without
            // affecting this field.
            _fields = new List<iMetaDataField>(fields);
        }


        public iMetaDataField Copy()
        {
            return new MetaDataCoalesceField(_name, new List<iMetaDataField>(_fields));
        }
        public iMetaDataField Copy(string name)
        {
            //No real context.. MetaDataCoalesceField defines the context itself with _name as key
            return new MetaDataCoalesceField(name, new List<iMetaDataField>(_fields));
        }

        public bool IsIComparable
        {
            get;
        }

        public ulong Length { get; set; }
        public string Name
        {
            get { return _name; }
        }
        public List<iMetaDataField> Fields
        {
            get { return _fields; }
        }

        public bool NotNull { get;  }
        public bool IsDirty { get; }

        public bool Automatically { get; }
        public bool PrimaryKey { get; }
        public EnumContainer? EnumContainer { get; }
        public Type FieldType { get; }
        public iMetaDataTable Parent { get; set; }
        public string StrongName
        {
            get { return _name; }
        }
        public bool IsEnum { get; }
        public virtual Func<object>? GetDefault { get;  }

        public bool Equal(iMetaDataField imdf)
        {
            return false;
        }
    }
}

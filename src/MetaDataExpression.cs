/*
 * Describes a computed column by its expression text and an optional name, with no table column
 * behind it. Name and StrongName both return the name. FieldType falls back to string until it is
 * set, and comparability is derived from FieldType once and then cached. Most other metadata
 * properties return fixed values, and copies keep only the name and the expression.
 */
using System;
using System.Collections.Generic;
using QuaraNo.Common;

namespace QuaraNo.Orm
{
    public class MetaDataExpression : iMetaDataField
    {
        private     iMetaDataTable  _parent     = null;
        private     Type            _fieldtype  = null;
        private     bool?           _IsIComparable = null;
        private     string          _name       = "";
        private     string          _value      = "";
		
		public MetaDataExpression()
        {

        }       
        public MetaDataExpression(string expression)
        {
            _value = expression;
        }
        public MetaDataExpression(string name, string expression)
        {
            // A null name becomes an empty string; the single-argument constructor leaves the name
            // empty as well.
            _name  = string.IsNullOrEmpty(name) ? string.Empty : name;
            _value = expression;
        }

        public iMetaDataField Copy()
        {
            // Parent and FieldType are not carried over, so a copy reports string as its type
            // until FieldType is set again.
            return new MetaDataExpression(_name, _value);
        }

        public iMetaDataField Copy(string NewName)
        {
            return new MetaDataExpression(NewName, _value);
        }

        public string Name
        {
            get { return _name;  }
        }
        public string StrongName
        {
            get { return _name;  }
        }
        public bool IsDirty { get; }
        public iMetaDataTable Parent
        {
            get
            {
                return _parent; 
            }
            set
            {
                _parent = value;
            }
        }
        public string ValueExpression
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
        public bool IsEnum
        {
            get { return false;  }
        }
        public bool IsIComparable
        {
            get
            { 
                // Double-checked locking computes the answer once. Because it is cached, setting
                // FieldType after the first read does not change it.
                if (_IsIComparable == null)
                {
                    lock (this)
                    {
                        if (_IsIComparable == null)
                        {
                            // For a generic type the interface check runs on its definition, e.g.
                            // Nullable<int> is checked as Nullable<>.
                            Type type = FieldType.IsGenericType ? FieldType.GetGenericTypeDefinition() : FieldType;
                            _IsIComparable = type.HasInterface(typeof(IComparable));
                        }
                    }
                }
                return _IsIComparable.GetValueOrDefault(); 
            }
        }
        public bool NotNull
        {
            get { return false;  }
        }
        public Type FieldType
        {
            get
            {
                if (_fieldtype != null) return _fieldtype;
                return typeof(string);
            }
            set { _fieldtype = value;  }
        }
        public EnumContainer EnumContainer
        {
            // Callers need to check IsEnum, which returns false, since reading this throws.
            get { throw new Exception("Not defined as an Enum"); }
        }
        public bool Automatically
        {
            get { return false;  }
        }
        public bool PrimaryKey
        {
            get { return false;  }
        }

        /// <summary>
        /// Length reads 0, and assigned values are discarded.
        /// </summary>
        public ulong Length { get { return 0; } set { } }

        public bool Equal(iMetaDataField imdf)
        {
            return false;
        }
        public virtual Func<object>? GetDefault { get;  }
    }

}

/*
 * Wraps metadata fields under another name and gathers fields into a collection that either holds
 * its own list or, while that list is empty, reads through a set of referenced tables.
 * MetaDataFieldAlias answers every type, key and default question by forwarding to the field it
 * wraps, while Name and StrongName both report the alias. MetaDataFieldCollection finds fields by
 * position, by case-insensitive name or by reference. Its enumerator, Clone and ToList all go
 * through Count and the integer indexer, so in referenced mode they walk the referenced tables.
 * Adding anything to the local list ends referenced mode for every later read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Presents an existing field under a new name; the wrapped field is held by reference, so
    /// type, length, key and default information follow that field.
    /// </summary>
    public class MetaDataFieldAlias : iMetaDataField, iMetaDataAliasField
    {
        /// <summary>
        /// Target of every forwarded property; it stays null after the parameterless constructor,
        /// and then each forwarding member and Copy throws a NullReferenceException.
        /// </summary>
        private iMetaDataField _aliasedField;
        /// <summary>
        /// Starts as the wrapped field's Parent but is independent afterwards: setting Parent here
        /// does not change the wrapped field.
        /// </summary>
        private iMetaDataTable _parent;
        private string _name = string.Empty;

        public MetaDataFieldAlias()
        {
        }

        /// <summary>
        /// Leaves the alias name empty and Parent null, so Name and StrongName both return an empty
        /// string.
        /// </summary>
        public MetaDataFieldAlias(iMetaDataField field)
        {
            _aliasedField = field;
        }

        public MetaDataFieldAlias(string name, iMetaDataField field)
        {
            // A null name becomes an empty string, so Name never returns null for this class.
            _name = name == null ? String.Empty : name;
            _aliasedField = field;
            // Reads field.Parent, so field must not be null here.
            _parent = field.Parent;
        }

        public iMetaDataField Copy()
        {
            // The copy shares the same wrapped field and takes its Parent from that field again,
            // so a Parent assigned to this alias is not carried over.
            return new MetaDataFieldAlias(_name, _aliasedField);
        }

        public iMetaDataField Copy(string NewName)
        {
            return new MetaDataFieldAlias(NewName, _aliasedField);
        }

        public bool IsDirty { get; }

        public string Name => _name;
        /// <summary>
        /// StrongName is the alias too, so name lookups in MetaDataFieldCollection match only the
        /// alias, never the wrapped field's own names.
        /// </summary>
        public string StrongName => _name;

        public iMetaDataField AliasedField => _aliasedField;

        public iMetaDataTable Parent { 
            get => _parent;
            set => _parent = value;
        }
        public bool IsEnum => _aliasedField.IsEnum;
        public bool IsIComparable => _aliasedField.IsIComparable;
        public bool NotNull => _aliasedField.NotNull;

        public Type FieldType { 
            get => _aliasedField.FieldType;
            set { } 
        }

        public EnumContainer EnumContainer => _aliasedField.EnumContainer;
        public bool Automatically => _aliasedField.Automatically;
        public bool PrimaryKey => _aliasedField.PrimaryKey;
        public ulong Length { 
            get => _aliasedField.Length; 
            set { }
        }

        public bool Equal(iMetaDataField imdf)
        {
            return false;
        }

        public virtual Func<object> GetDefault => _aliasedField.GetDefault;
    }

    public class MetaDataFieldCollection : IEnumerable
    {
        /// <summary>
        /// When set and the local list is empty, Count and all three indexers read through these
        /// tables instead of _list.
        /// </summary>
        private ReferencedMetaDataCollection _referencedTables;
        /// <summary>
        /// Local fields in insertion order; duplicates are kept, and the membership checks below
        /// compare by reference.
        /// </summary>
        private List<iMetaDataField> _list = new List<iMetaDataField>();

        public MetaDataFieldCollection()
        {
        }
        
        public MetaDataFieldCollection(ReferencedMetaDataCollection resource)
        {
            _referencedTables = resource;
        }
        
        /// <summary>
        /// Copies the table's current fields into the local list, so the collection does not follow
        /// later changes to the table.
        /// </summary>
        public MetaDataFieldCollection(iMetaDataTable imdt)
        {
            foreach (iMetaDataField field in imdt)
            {
                Add(field);
            }
            
        }
        
        public MetaDataFieldCollection(List<iMetaDataField> fields)
        {
            foreach (var field in fields)
            {
                Add(field);
            }
        }
        
        /// <summary>
        /// Checks only the local list by reference identity, so fields reachable only through
        /// referenced tables are reported as absent.
        /// </summary>
        public bool Contains(iMetaDataField field)
        {
            var res = false;
            foreach (var item in _list)
            {
                if (ReferenceEquals(item, field))
                {
                    res = true;
                    break;
                }
            }
            return res;
        }
        
        public void Clear()
        {
            _list.Clear();
        }

        public int Count
        {
            get
            {
                // Example: referenced tables with 3 and 2 fields and an empty local list give 5;
                // once any field is added, only the local list is counted.
                if (_list.Count == 0 && _referencedTables != null)
                {
                    var c = 0;
                    foreach (iMetaDataTable tm in _referencedTables)
                        c += tm.Count;
                    return c;
                }

                return _list.Count;
            }
        }

        public iMetaDataField this[int index]
        {
            get
            {
                // Walks the tables in order with a counter compared before it increments; with
                // tables of 3 and 2 fields, index 3 returns the first field of the second table.
                // An index with no match falls through to the exception below because the local
                // list is empty.
                if (_list.Count == 0 && _referencedTables != null)
                {
                    var c = 0;
                    foreach (iMetaDataTable tm in _referencedTables)
                        foreach (iMetaDataField f in tm)
                            if (c++ == index)
                                return f;
                }

                if (_list.Count == 0) throw new NoFieldsDefinedInCollectionException();
                // In list mode a bad index raises IndexOutOfRangeException rather than the List's
                // own ArgumentOutOfRangeException.
                if (index < 0 || index >= _list.Count) throw new IndexOutOfRangeException();
                return _list[index];
            }
        }

        private bool Compare(string a, string b)
        {
            // Case-insensitive comparison with String.Compare and ignoreCase true, which uses the
            // current culture.
            return String.Compare(a, b, true) == 0;
        }
        
        public iMetaDataField this[string fieldname]
        {
            get
            {
                // A null fieldname throws NullReferenceException here.
                fieldname = fieldname.ToLower();

                // Matches either Name or StrongName and returns the first hit in table order; no
                // match leads to the exception below rather than null.
                if (_list.Count == 0 && _referencedTables != null)
                {
                    foreach (iMetaDataTable tm in _referencedTables)
                        foreach (iMetaDataField f in tm)
                            if (Compare(fieldname, f.Name) || Compare(fieldname, f.StrongName))
                                return f;
                }


                if (_list.Count == 0) throw new NoFieldsDefinedInCollectionException();
                foreach (iMetaDataField field in _list)
                {
                    if (Compare(fieldname, field.Name) || Compare(fieldname, field.StrongName))
                        return field;
                }

                // Only list mode reports a missing name as null.
                return null;
            }
        }

        public iMetaDataField this[iMetaDataField field]
        {
            get
            {
                // Identity lookup: a hit returns the very instance passed in, so the result mainly
                // tells found from null.
                if (_list.Count == 0 && _referencedTables != null)
                {
                    foreach (iMetaDataTable tm in _referencedTables)
                        foreach (iMetaDataField f in tm)
                            if (ReferenceEquals(f, field))
                                return f;
                }


                if (_list.Count == 0) throw new NoFieldsDefinedInCollectionException();
                foreach (iMetaDataField fld in _list)
                {
                    if (ReferenceEquals(fld, field))
                        return fld;
                }

                return null;
            }
        }

        /// <summary>
        /// Each Add appends without checking duplicates and returns this so calls can be chained;
        /// adding anything ends referenced mode.
        /// </summary>
        public MetaDataFieldCollection Add(List<iMetaDataField> fields)
        {
            foreach (var field in fields)
            {
                _list.Add(field);
            }
            return this;
        }
        
        public MetaDataFieldCollection Add(iEntityField entityField)
        {
            // Stores the entity field's Field, not the entity field itself.
            _list.Add(entityField.Field);
            return this;
        }
        
        public MetaDataFieldCollection Add(iMetaDataField Field)
        {
            _list.Add(Field);
            return this;
        }
        
        public MetaDataFieldCollection Add(iMetaDataTable table)
        {
            foreach (iMetaDataField metaDataField in table)
            {
                _list.Add(metaDataField);
            }
            return this;
        }
        
        public MetaDataFieldCollection Remove(iMetaDataField Field)
        {
            // Removes only the first matching entry when the field was added more than once.
            _list.Remove(Field);
            return this;
        }
        
        public MetaDataFieldCollection Clone()
        {
            // The clone gets no referenced tables: in referenced mode it receives a flat local
            // copy of their fields.
            var fieldCollection = new MetaDataFieldCollection();
            foreach (iMetaDataField imdf in this)
            {
                fieldCollection.Add(imdf);
            }

            return fieldCollection;
        }

        public List<iMetaDataField> ToList()
        {
            var list = new List<iMetaDataField>();
            foreach (iMetaDataField item in this)
            {
                list.Add(item);
            }

            return list;
        }

        public IEnumerator GetEnumerator()
        {
            return new MetaDataFieldCollectionEnumerator(this);
        }

        private class MetaDataFieldCollectionEnumerator : IEnumerator
        {
            private MetaDataFieldCollection _collection;
            /// <summary>
            /// Count is captured once when enumeration starts and Reset does not refresh it, so
            /// later changes do not alter how many steps run.
            /// </summary>
            private int _count;
            private int position = -1;

            public MetaDataFieldCollectionEnumerator(MetaDataFieldCollection collection)
            {
                _collection = collection;
                _count = _collection.Count;
            }

            public bool MoveNext()
            {
                if (position < _count - 1)
                {
                    position++;
                    return true;
                }

                return false;
            }

            public void Reset()
            {
                position = -1;
            }

            /// <summary>
            /// Each access re-runs the indexer, which in referenced mode rescans the tables from
            /// the start.
            /// </summary>
            public object Current => _collection[position];
        }
    }
}

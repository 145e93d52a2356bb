/*
 * Holds table indexes in insertion order, found by position or case-insensitive name, and can dump
 * each index with its fields as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace QuaraNo.Orm
{
    public class MetaDataIndexCollection : IEnumerable
    {
        public MetaDataIndexCollection()
        {
        }

        public iMetaDataIndex this[int Index] => _list[Index];

        public iMetaDataIndex this[string Index]
        {
            get
            {
                foreach (var imdi in _list)
                {
                    // Ordinal, case-insensitive match; the first index with that name wins and a
                    // missing name gives null.
                    if (String.Equals(imdi.Name, Index, StringComparison.OrdinalIgnoreCase))
                        return imdi;
                }

                return null;
            }
        }

        public List<iMetaDataIndex> ToList()
        {
            // Returns a new list of the same entries, so adding to or removing from it does not
            // change the collection.
            return new List<iMetaDataIndex>(_list);
        }

        public int Count => _list.Count;

        public void Add(iMetaDataIndex imdi)
        {
            _list.Add(imdi);
        }

        public void Remove(iMetaDataIndex imdi)
        {
            _list.Remove(imdi);
        }

        public void Clear()
        {
            _list.Clear();
        }

        public override string ToString()
        {
            var info = new StringBuilder();
            // The foreach casts each entry to MetaDataIndex, so any other iMetaDataIndex
            // implementation throws InvalidCastException here.
            foreach (MetaDataIndex imdi in this)
            {
                // Example: an index "PK" on field "Id" gives the lines "index PK" and "  field
                // Id", each ended by a newline.
                info.Append($"index {imdi.Name}").Append("\n");
                foreach (var field in imdi.List)
                {
                    info.Append($"  field {field.StrongName}").Append("\n");
                }
            }
            return info.ToString();
        }

        public IEnumerator GetEnumerator()
        {
            return new MetaDataIndexCollectionEnumerator(this);
        }

        /// <summary>
        /// Initialised at declaration, so it exists before any constructor body or member uses it.
        /// </summary>
        private List<iMetaDataIndex> _list = new List<iMetaDataIndex>();

        private class MetaDataIndexCollectionEnumerator : IEnumerator
        {
            private MetaDataIndexCollection _collection;
            private int position = -1;

            public MetaDataIndexCollectionEnumerator(MetaDataIndexCollection collection)
            {
                _collection = collection;
            }

            public bool MoveNext()
            {
                // Count is read live on each step, unlike the snapshot taken by
                // MetaDataFieldCollection's enumerator.
                if (position < _collection.Count - 1)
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

            public object Current => _collection[position];
        }
    }
}

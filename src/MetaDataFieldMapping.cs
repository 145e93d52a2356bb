/*
 * Keeps an ordered list of fields reached by position or by enumeration, with duplicates allowed.
 */
using System.Collections;
using System.Collections.Generic;

namespace QuaraNo.Orm
{
    public class MetaDataFieldMapping : IEnumerable
    {
        private List<iMetaDataField> _mapping = new List<iMetaDataField>();

        public MetaDataFieldMapping()
        {
        }

        public int Count => _mapping.Count;

        public void Add(iMetaDataField Field)
        {
            _mapping.Add(Field);
        }

        /// <summary>
        /// Out-of-range indexes throw the List's ArgumentOutOfRangeException.
        /// </summary>
        public iMetaDataField this[int index] => _mapping[index];

        public IEnumerator GetEnumerator()
        {
            return new MetaDataFieldMappingEnumerator(this);
        }

        private class MetaDataFieldMappingEnumerator : IEnumerator
        {
            private MetaDataFieldMapping _mapping;
            private int position = -1;

            public MetaDataFieldMappingEnumerator(MetaDataFieldMapping map)
            {
                _mapping = map;
            }

            public bool MoveNext()
            {
                // Count is read on every step, so fields added during enumeration are visited.
                if (position < _mapping.Count - 1)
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

            public object Current => _mapping[position];
        }
    }
}

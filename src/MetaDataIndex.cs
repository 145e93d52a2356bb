/*
 * Describes a table index and derives a text key from its name, type, Null flag and field names;
 * GetHashCode is the hash of that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraNo.Common.Collections;
using QuaraNo.Common.Extensions;

namespace QuaraNo.Orm
{
    public class MetaDataIndex : iMetaDataIndex
    {
        public MetaDataIndex()
        {
        }

        public string Name { get; set; }
        public eMetaDataIndexType Type { get; set; }
        public bool Null { get; set; }
        
        public virtual string GetHash()
        {
            // Name must be set, since it is lowercased first. Field names are stripped of empty
            // ones, lowercased, sorted and de-duplicated, so indexes over the same fields in any
            // order or case give the same key: fields "B", "a", "b" contribute a and b.
            var parts = new List<string> { Name.ToLowerInvariant() };
            parts.Add(Type.AsString()?.ToLowerInvariant());
            parts.Add(Null.AsString());
            parts.AddNotNull(List?.Where(f => !string.IsNullOrEmpty(f.Name))
                    .Select(f => f.Name.ToLowerInvariant()).OrderBy(m => m).Distinct().ToList());
            return parts.Combine(':');
        }
        
        public override int GetHashCode()
        {
            return GetHash().GetHashCode();
        }
  
        private List<iMetaDataField> _List;
        /// <summary>
        /// Created on first read, so List is never null.
        /// </summary>
        public List<iMetaDataField> List => _List ?? (_List = new List<iMetaDataField>());

        public bool Contains(iMetaDataField field)
        {
            var res = false;
            // Reads the backing field so a lookup does not create the list.
            if (_List != null)
            {
                foreach (var listField in _List)
                {
                    if (ReferenceEquals(listField, field))
                    {
                        res = true;
                        break;
                    }
                }
            }

            return res;
        }

        public int Count => List?.Count ?? 0;

        public iMetaDataField this[int index] => List[index];
    }
}

using System.Collections.Generic;

using QuaraNo.Common;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Describes a table index by its name, type and ordered columns.
    /// </summary>
    public interface iMetaDataIndex
    {
        /// <summary>
        /// Name of the index.
        /// </summary>
        string Name { get; set; }
        
        /// <summary>
        /// Whether null values are allowed in the index.
        /// </summary>
        bool Null { get; set; }
        
        /// <summary>
        /// Kind of index; Index is the enum default.
        /// </summary>
        eMetaDataIndexType Type { get; set; }
        
        /// <summary>
        /// List of column to create the index
        /// </summary>
        List<iMetaDataField> List { get; }

        /// <summary>
        /// Number of columns in the index.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Indicates it the field is part of the index
        /// </summary>
        /// <param name="field">Field to look in the index</param>
        /// <returns>True is the field is part of the index</returns>
        public bool Contains(iMetaDataField field);

        /// <summary>
        /// Creates an hash value for the given index
        /// </summary>
        /// <returns>Hash value for definition comparison</returns>
        public string GetHash();
    }
}

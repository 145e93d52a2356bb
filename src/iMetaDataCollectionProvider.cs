using System.Collections;
using System.Collections.Generic;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Collection of table metadata, looked up by name or by position.
    /// </summary>
    public interface iMetaDataCollectionProvider : IEnumerable
    {

        /// <summary>
        /// Checks whether a table with this name is in the collection.
        /// </summary>
        public bool Contains(string TableName);

        /// <summary>
        /// Looks a table up by its name.
        /// </summary>
        public iMetaDataTable this[string TableName] { get; }

        /// <summary>
        /// Looks a table up by its position.
        /// </summary>
        public iMetaDataTable this[int index] { get; }

        /// <summary>
        /// Adds a MetaDataTable to the collection
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public iMetaDataCollectionProvider Add(iMetaDataTable table);

    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Table metadata: its fields in order, its indexes and its update tracking.
    /// </summary>
    public interface iMetaDataTable : IEnumerable<iMetaDataField>
    {
        /// <summary>
        /// Database Provider handle
        /// </summary>
        iDBProvider Provider
        {
            get;
            set;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Gets a meta data field from the collection identified by the given meta data field.
        /// </summary>
        /// <param name="field">Requested meta data field</param>
        /// <returns>iMetaDataField</returns>
        iMetaDataField this[iMetaDataField Field]
        {
            get;
        }

        /// <summary>
        /// Looks up the column behind an entity field.
        /// </summary>
        iMetaDataField this[iEntityField refField]
        {
            get;
        }

        /// <summary>
        /// Defines a field by its field name
        /// </summary>
        /// <param name="Fieldname">Name of the field</param>
        /// <returns>Returns the matching field or null if not found</returns>
        iMetaDataField this[string Fieldname]
        {
            get;

        }

        /// <summary>
        /// Defines the table field by its index.
        /// </summary>
        /// <param name="Index">Index of the requested</param>
        /// <returns>Requested field or null if the index is wrong</returns>
        iMetaDataField this[int Index]
        {
            get;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Indicted that the given field name is part of this table
        /// </summary>
        /// <param name="Fieldname">Field name to test</param>
        /// <returns>True/False if the field is part of the table</returns>
        bool Contains(string Fieldname);
        /// <summary>
        /// Checks whether this field is part of the table.
        /// </summary>
        bool Contains(iMetaDataField field);


        //---------------------------------------------------------------------

        /// <summary>
        /// Origin table of this object. Null if this object was created by means of runtime.
        /// The Origin is the iMetaDataTable provided by the database or the manuel creted meta data table.
        /// All cloned meta data tables refer to the original table.
        /// The origin table must exists!
        /// </summary>
        iMetaDataTable Origin { get; }
        //---------------------------------------------------------------------

        /// <summary>
        /// Database name of the table
        /// </summary>
        string Database
        {
            get;
        }

        /// <summary>
        /// Table name
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Removes all meta data fields from the table
        /// </summary>
        void Clear();

        /// <summary>
        /// Table list collection count.
        /// Number of elements in the collection.
        /// </summary>
        int Count
        {
            get;
        }

        /// <summary>
        /// Indicates that this table is a system table
        /// </summary>
        bool SystemTable
        {
            get;
        }

        /// <summary>
        /// Primary key of the table
        /// </summary>
        MetaDataField PrimaryKey
        {
            get;
        }

        /// <summary>
        /// Creates a FieldValueCollection out of it
        /// </summary>
        /// <returns></returns>
        FieldValueCollection GetFieldValueCollection();


        /// <summary>
        /// Adds a field to the end of the list;
        /// Returns the table reference for easy fields adding
        /// </summary>
        /// <param name="Field">Field to add</param>
        /// <returns>Returns the table reference</returns>
        MetaDataTable Add(iMetaDataField Field);

        /// <summary>
        /// Indexes currently known for this table.
        /// </summary>
        MetaDataIndexCollection Indexes { get; }
        /// <summary>
        /// Reloads the indexes from the database over the given connection.
        /// </summary>
        ProviderResult RefreshIndexes(IDbConnection connection);

        /// <summary>
        /// Gets the last records update time
        /// </summary>
        DateTime LastUpdateTime { get; }

        /// <summary>
        /// Sets the last records update time
        /// </summary>
        /// <returns>timestamp in ms didgit with the time</returns>
        long SetLastUpdateTime();

        /// <summary>
        /// Sets the last update time
        /// </summary>
        /// <param name="value">Datetime value. Overrides the UtcNow tim ein the function</param>
        /// <returns>timestamp in ms digists with the timee</returns>
        public long SetLastUpdateTime(DateTime value);

        /// <summary>
        /// Returns the current update counter
        /// </summary>
        long UpdateCounter { get; }
        /// <summary>
        /// Gives back the fields as a list, in table order.
        /// </summary>
        List<iMetaDataField> ToList();
    }
}

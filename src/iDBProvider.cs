using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Extensions.Logging;

using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    //-----------------------------------------------------------------------------

    /// <summary>
    /// The DataAccessProvider Interface defines the 
    /// </summary>
    public interface iDBProvider
    {
        #region public properties
        //---------------------------------------------------------------------

        bool CanHaveMultipleTables { get; }

        /// <summary>
        /// Connection string the provider was set up with.
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Prefix put in front of parameter names in generated SQL, which depends on the provider.
        /// </summary>
        string ParameterSymbol { get; }


        /// <summary>
        /// Name of the database the provider talks to.
        /// </summary>
        string DatabaseName { get; }

        /// <summary>
        /// Capabilities of the provider, such as whether primary keys may be updated.
        /// </summary>
        IProviderFeatures Features { get; set; }

        /// <summary>
        /// Defines wether or not an seperate connection to the given database is used for retrieving the table schema from the database
        /// </summary>
        bool UseSeperateConnectionOnSchemaValidation { get; set; }


        #endregion public properties

        #region public methods
        //---------------------------------------------------------------------

        bool CompareFields(iMetaDataField sourceField, iMetaDataField databaseField);


        /// <summary>
        /// Checks that the database can be reached and reports the outcome as a ProviderResult.
        /// </summary>
        ProviderResult TestConnection();

        /// <summary>
        /// Logger used for provider diagnostics, settable after construction.
        /// </summary>
        ILogger Logger { get; set; }

        /// <summary>
        /// Writes one message to the provider log.
        /// </summary>
        void Log(string Message);

        /// <summary>
        /// Gets the provider setting class handle.
        /// </summary>
        ProviderSettings Settings { get; set; }

        /// <summary>
        /// Instructs the provider to not make schema changes to the database
        /// </summary>
        bool DisableSchemaUpdates { get; set; }

        /// <summary>
        /// Gets the active database connection
        /// 
        /// When the property(ReadOnly) on the host, the active provider is not read-only! the Data Update methods checks then the Host for write protection
        /// 
        /// </summary>
        /// <returns>Active Connection or null if not set</returns>
        IDbConnection DbConnection { get; }

        /// <summary>
        /// Reads and changes table indexes for this provider.
        /// </summary>
        iDBProviderIndexes IndexProvider { get; }

        #endregion

        #region public metadata
        //---------------------------------------------------------------------

        /// <summary>
        /// Provides acces to all known meta data tables
        /// </summary>
        iMetaDataCollectionProvider MetaDataCollection { get; }


        #endregion public metadata

        #region public data access
        //---------------------------------------------------------------------

        string ConditionTypeToString(ConditionType type);

        /// <summary>
        /// Gets a list of table name
        /// </summary>
        /// <param name="conn"></param>
        /// <returns>string array with db table names</returns>
        string[] GetTableNames(IDbConnection conn);

        /// <summary>
        /// creates an iMetaDataTable object from the given table name and db 
        /// 
        /// If a database name is giveen, the created meta data table must belong to this db
        /// </summary>
        /// <param name="conn">database connection</param>
        /// <param name="table">name of the requested table</param>
        /// <returns></returns>
        iMetaDataTable GetSchema(IDbConnection conn, iMetaDataTable table);


        /// <summary>
        /// Last change time of the table as reported by the database.
        /// </summary>
        DateTime TableModifiedDateTime(IDbConnection conn, iMetaDataTable MetaData);

        /// <summary>
        /// Creates an Entity from the given query object
        /// </summary>
        /// <typeparam name="T">Entity type. Use TemplateBuilder to obtain entity classes from meta data</typeparam>
        /// <param name="connection">Database connection</param>
        /// <param name="commandTimeout">
        /// Default command timeout, not suggested to use OOME-Protection
        /// </param>
        /// <param name="query">Query</param>
        void FetchWithCallback(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query, FetchDelegate fetchCallback);

        /// <summary>
        /// Create an Entity from the given Query
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connection"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        T FetchEntity<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query) where T : iEntity, new();


        /// <summary>
        /// Fetches from database and creates a collection 
        /// </summary>
        /// <typeparam name="T">Entity type</typeparam>
        /// <param name="connection"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="query">Query(optional)</param>
        /// <returns></returns>
        List<T> FetchCollection<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query) where T : iEntity, new();

        /// <summary>
        /// Fetches anonymous entities from the database and converts it with the given mapping object to the given type T
        /// 
        /// refelction can only convert primitive types(string, long, ...)
        /// </summary>
        /// <typeparam name="T">Projection entity class</typeparam>
        /// <param name="connection"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="mapping">Mapping from the anonymous type to the projection class</param>
        /// <param name="query">Query</param>
        /// <returns></returns>
        List<T> FetchProjection<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, EntityProjectorMapping<T> mapping, Query query) where T : new();

        /// <summary>
        /// Simple Query which retrives only the Value Part of the iMetaDataFild class
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="imdf"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        List<T> FetchListSingleField<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataField imdf, Query query);

        /// <summary>
        /// Simple Query which retrieves onyl the value of the given field
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connection"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="field"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        List<T> FetchListSingleField<T>(IDbConnection connection, QueryCommandTimeout commandTimeout, iEntityField entityField, Query query);


        /// <summary>
        /// Collects values by following keyField links from keyValue across the records.
        /// </summary>
        List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField keyField, iMetaDataField pkField, object keyValue);
        /// <summary>
        /// Same recursion, with an extra condition that restricts every step.
        /// </summary>
        List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField keyField, iMetaDataField pkField, object keyValue, ICondition additionalCondition);

        /// <summary>
        /// The parent and child fields define the links, and selectedField is the value collected
        /// at each step.
        /// </summary>
        List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue);
        /// <summary>
        /// Same recursion, with an extra condition that restricts every step.
        /// </summary>
        List<T> RecursiveList<T>(IDbConnection connection, iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue, ICondition additionalCondition);
        #endregion

        #region public schema / metadata
        //---------------------------------------------------------------------

        /// <summary>
        /// Create a new table in the database
        /// </summary>
        /// <param name="connection">Provider connection</param>
        /// <param name="metaData">Table meta data for table creation</param>
        /// <returns>Returns true if successfull</returns>
        ProviderResult CreateTableFromMetaData(IDbConnection connection, iMetaDataTable metaData, bool drop);


        /// <summary>
        /// Drops the given field from the database table
        /// </summary>
        /// <param name="conn">Connection to use</param>
        /// <param name="mdt">Table the field belongs</param>
        /// <param name="field">Field to drop</param>
        /// <returns>Returns true if operation was successful</returns>
        ProviderResult MetaDataDropField(IDbConnection conn, iMetaDataTable mdt, iMetaDataField field);

        /// <summary>
        /// Drops the given fields from the table.
        /// The fields must belong to the given table!
        /// </summary>
        /// <param name="conn">Connection to use</param>
        /// <param name="mdt">Table the field belongs</param>
        /// <param name="field">Field list to drop</param>
        /// <returns>Returns true if operation was successful</returns>
        ProviderResult MetaDataDropField(IDbConnection conn, iMetaDataTable mdt, MetaDataFieldCollection fields);

        /// <summary>
        /// Adds the given field to the given meta data table
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="model"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        ProviderResult MetaDataAddField(IDbConnection conn, iMetaDataTable mdt, iMetaDataField field);

        /// <summary>
        /// Changes the definition of an existing column to match the given field.
        /// </summary>
        ProviderResult MetaDataAlterField(IDbConnection connection, iMetaDataTable mdt, iMetaDataField field);
        #endregion

        #region public transactions
        //---------------------------------------------------------------------
        /// <summary>
        /// Starts an transaction 
        /// Must be committed with TransactionCommit or TransactionRollback
        /// </summary>
        /// <param name="conn">Current connection</param>
        /// <returns>On failure returns conn</returns>
        IDbConnection TransactionStart(IDbConnection conn);

        /// <summary>
        /// Commits the current transaction
        /// </summary>
        /// <param name="conn">Connection with transaciton</param>
        /// <returns></returns>
        ProviderResult TransactionCommit(IDbConnection conn);

        /// <summary>
        /// Rollback the current transaction
        /// </summary>
        /// <param name="conn">Connection with active transaction</param>
        /// <returns>Number of affected rows</returns>
        ProviderResult TransactionRollback(IDbConnection conn);

        #endregion

        #region data manipulation
        //---------------------------------------------------------------------

        /// <summary>
        /// Gets the number of found elements accorinding to the query conditions
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="query">Select query to count</param>
        /// <returns></returns>
        int GetCount(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query);

        /// <summary>
        /// Saves the values to the given meta data table
        /// </summary>
        /// <param name="conn">Connection to the actual database</param>
        /// <param name="metaData">Target metadata table of the table</param>
        /// <param name="values">Values to save. Values not maped to the table are ignored</param>
        /// <returns>Returns the number of affected rows. If negative, nothing as saved</returns>
        ProviderResult Save(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values);

        /// <summary>
        /// Deletes the given conditions
        /// </summary>
        /// <param name="conn">Database connection</param>
        /// <param name="MetaData">Table</param>
        /// <param name="conditions">Conditions to delete</param>
        /// <returns></returns>
        ProviderResult Delete(IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaDataTable, ConditionCollection conditions);

        /// <summary>
        /// Delete records redefined by the where conditions 
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        ProviderResult Delete(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query);


        /// <summary>
        /// Sets the given values on every row of the table that matches the conditions.
        /// </summary>
        ProviderResult Update(IDbConnection conn, QueryCommandTimeout commandTimeout, iMetaDataTable MetaData, ConditionCollection conditions, FieldValueCollection values);

        /// <summary>
        /// Same update, with the table and filter taken from the query.
        /// </summary>
        ProviderResult Update(IDbConnection connection, QueryCommandTimeout commandTimeout, Query query, FieldValueCollection values);

        /// <summary>
        /// Renames the column to newName, leaving its definition as it is.
        /// </summary>
        ProviderResult MetaDataFieldRename(IDbConnection conn, iMetaDataTable mdt, iMetaDataField field, string newName);
        #endregion

        /// <summary>
        /// Test if the field can hold the value of the requested type
        /// 
        /// Compatible True: Field can hold the requested type(No conversion needed)
        /// Compatible False: Field can not hold the requested type1
        /// Compatible Null: Field can hold the requested type, but if saves the value will be coverted to another value (datetime to string)
        /// </summary>
        /// <param name="field">Meta Data Field to check</param>
        /// <param name="requestedType">type going to put into the field</param>
        /// <returns>Returns if the target field can/not contain the value type</returns>
        bool? AcceptTypeForField(iMetaDataField field, Type requestedType);

        /// <summary>
        /// Normalizes field types to implemented type constraits
        /// </summary>
        /// <param name="requestedType">Requested Field Type</param>
        /// <returns></returns>
        Type NormalizeFieldType(Type requestedType);

        /// <summary>
        /// Removes the table described by the metadata from the database.
        /// </summary>
        ProviderResult DropTable(IDbConnection connection, iMetaDataTable metaData);

        /// <summary>
        /// Builds an entity of type T from values keyed by metadata field.
        /// </summary>
        T CreateEntity<T>(Dictionary<iMetaDataField, object> values) where T : iEntity, new();

        /// <summary>
        /// Builds the SELECT command for the query without running it.
        /// </summary>
        IDbCommand CreateSelectCommand(Query query);

        /// <summary>
        /// Checks that the field name is allowed as a column name for this provider.
        /// </summary>
        bool ValidateFieldNameAllowed(iMetaDataField field);
        /// <summary>
        /// Same check, done on a bare name.
        /// </summary>
        bool ValidateFieldNameAllowed(string fieldname);
    }

    // -------------------------------------------------------------------------

    public interface iDBProviderHost : iDBProvider
    {
        /// <summary>
        /// The provider that actually does the work behind this host.
        /// </summary>
        iDBProvider CurrentProvider { get; }

        /// <summary>
        /// Host wide write protection; update methods check this flag on the host and not on the
        /// provider.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        /// Tells whether the current provider is connected and in a usable state.
        /// </summary>
        bool CheckStatusProviderOK { get; }

        /// <summary>
        /// Creates the Meta Data (iMetaDataTable) from the current schema
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tablename"></param>
        /// <param name="systbl"></param>
        /// <returns></returns>
        ProviderResult CreateMetaDataFromSchema(IDbConnection connection, string tablename, bool systbl);

        /// <summary>
        /// Reloads the metadata of the named table from the database schema.
        /// </summary>
        ProviderResult RefreshMetaData(IDbConnection connection, string tablename);
        /// <summary>
        /// Same reload, for a table already known as metadata.
        /// </summary>
        ProviderResult RefreshMetaData(IDbConnection connection, iMetaDataTable imdt);


        /// <summary>
        /// Attaches a provider given by its runtime type and returns whether that worked.
        /// </summary>
        bool ConnectProvider(System.Type providerType);
        /// <summary>
        /// Generic form of the same call, limited to iDBProvider types.
        /// </summary>
        bool ConnectProvider<T>() where T : iDBProvider;
    }

}

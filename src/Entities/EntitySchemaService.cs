/*
 * Keeps database tables in step with entity metadata. ValidateSchema resolves a table to its
 * Origin and, once per table instance in this service, sets automatic Guid and DateTime defaults
 * and compares the table with what the provider reads from the database. A missing table is
 * created, missing columns are added, differing ones altered, extra ones dropped or only logged,
 * and indexes are synced when the provider has an index provider. Validated tables are kept in a
 * shared bag guarded by a lock, so concurrent callers do the work once. Separate helpers read
 * table, field and index definitions from attributes on EntityField properties by reflection.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Reflection;
using QuaraNo.Orm.MetaData;

namespace QuaraNo.Orm.Entities;

public class EntitySchemaService
{
    /// <summary>
    /// When true, database columns that the metadata lacks are logged instead of dropped.
    /// </summary>
    public virtual bool AutoSchemaUpdateKeepFields { get; set; } = false;

    /// <summary>
    /// When true, ValidateSchema skips creating and comparing the table but still reads its
    /// modified time and marks it validated.
    /// </summary>
    public virtual bool DisableAutoSchemaUpdates { get; set; } = false;
    
    /// <summary>
    /// Will return the tablename value from The EntityTableAttribute
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public virtual string? GetTablenameFromAttribute<T>()
        where T: iEntityFields
    => typeof(T).GetTypeInfo().GetCustomAttributes(typeof(EntityTableAttribute),false).FirstOrDefault() is EntityTableAttribute eta?eta.TableName:null;

    /// <summary>
    /// Only attributes declared directly on T are considered (inherit false); the result is null
    /// when T has none.
    /// </summary>
    public virtual EntityTableAttribute? GetEntityTableAttribute<T>()
        where T: iEntityFields
    => typeof(T).GetTypeInfo().GetCustomAttributes(typeof(EntityTableAttribute), false).FirstOrDefault() as EntityTableAttribute;

    /// <summary>
    /// Looks only at public properties typed EntityField; each index attribute instance is its own
    /// key, so several index attributes on one property all map to that property.
    /// </summary>
    protected virtual Dictionary<EntityFieldIndexAttribute,PropertyInfo> GetIndexAttributes<T>()
        where T: iEntityFields
    {
        Dictionary<EntityFieldIndexAttribute,PropertyInfo> ret = new();
        PropertyInfo[] piArr = typeof(T).GetProperties();
        foreach(PropertyInfo pi in piArr)
        {
            if(pi.PropertyType == typeof(EntityField))
            {
                object[] attributes = pi.GetCustomAttributes(typeof(EntityFieldIndexAttribute), false);
                if (attributes != null && attributes.Length > 0)
                    foreach (object attribute in attributes)
                    {
                        ret.Add(attribute as EntityFieldIndexAttribute, pi);                       
                    }
            }
        }

        return ret;
    }

    protected virtual Dictionary<iMetaDataField,PropertyInfo> GetPropertiesWithMetaDataAttributes<T>(iDBProvider provider)
        where T: iEntityFields
    {
        Dictionary<iMetaDataField, PropertyInfo> ret = new ();
        PropertyInfo[] piArr = typeof(T).GetProperties();
        foreach(PropertyInfo pi in piArr)
        {
            if(pi.PropertyType == typeof(EntityField))
            {
                object[] attributes = pi.GetCustomAttributes(typeof(EntityFieldDescriptionAttribute), false);
                if (attributes != null && attributes.Length > 0)
                    foreach (object attribute in attributes)
                    {
                        // Unlike GetSchemaFromAttributes, this conversion passes the provider to
                        // ToMetaDataField.
                        iMetaDataField mdf = (attribute as EntityFieldDescriptionAttribute).ToMetaDataField(provider);
                        ret.Add(mdf, pi);                       
                    }
            }
        }

        return ret;
    }
    /// <summary>
    /// Names the table from EntityTableAttribute, throwing MissingEntityTableAttributeException
    /// when it is absent, and adds one field per EntityField property that carries a description
    /// attribute.
    /// </summary>
    public iMetaDataTable GetSchemaFromAttributes<T>()
        where T: iEntityFields
    => new MetaDataTable((GetEntityTableAttribute<T>() ?? throw new MissingEntityTableAttributeException()).TableName){typeof(T).GetProperties().Where(pi => pi.PropertyType == typeof(EntityField) && pi.GetCustomAttribute<EntityFieldDescriptionAttribute>(false) != null).Select(pi => pi.GetCustomAttribute<EntityFieldDescriptionAttribute>(false).ToMetaDataField()).ToList()};

    private iMetaDataTable? GetSchemaFromDB(iDBProvider dataAccessProvider, IDbConnection connection, string tableName)
    {
        MetaDataTable imdt = new(tableName);
        try
        {
            // Any exception from the provider is swallowed and returned as null, which
            // ValidateAndUpdateSchema takes to mean the table does not exist and creates it.
            return dataAccessProvider.GetSchema(connection, imdt);
        }
        catch
        {
            return null;
        }
        
    }

    /// <summary>
    /// Each required field is looked up by name in the database table: a missing column is added,
    /// and a differing one is either accepted by the provider or altered. Returns true when any
    /// field was missing or differed, including the accepted case, because updated is set after
    /// both branches. A failed provider call throws with its error text.
    /// </summary>
    protected virtual bool ValidateExistingAndEqual(iDBProvider dataAccessProvider, IDbConnection connection, iMetaDataTable sourceTable, iMetaDataTable databaseTable)
    {
        bool updated = false;

        // Lets check whether existing fields match defaults.
        foreach(iMetaDataField requiredType in sourceTable)
        {
            iMetaDataField? actualField = GetFieldFromTable(databaseTable, requiredType.Name);
            
            /*
            * Just in case the HarshQl Designer got it wrong, just changed
            * the metadata to reflect the required action
            */
            if (actualField != null && actualField.FieldType == typeof(QuaraNo.Orm.MetaData.OrmUserDefinedField))
                ((MetaDataField)actualField).FieldType = requiredType.FieldType;
            
            if (actualField == null)
            {
                ProviderResult pr;
                if (!(pr = dataAccessProvider.MetaDataAddField(connection, databaseTable, requiredType)).OK)
                    throw new Exception(pr.Error ?? "Failed to update field");

                updated = true;
            }
            else if(!dataAccessProvider.CompareFields(requiredType, actualField))
            {
                /*
                 * Some field differences can be maintained without completely changing
                 * the field. Change length, etc.
                 */
                if(dataAccessProvider.AcceptTypeForField(actualField, requiredType.FieldType) ?? false)
                {
                    // No further actions
                }
                else
                {
                    /*
                    * This exception thrown also occurs if user tries to modify an autogenerated
                    * field in a non-limited designer file.
                    */
                    ProviderResult pr;
                    if (!(pr = dataAccessProvider.MetaDataAlterField(connection, databaseTable, requiredType)).OK)
                        throw new Exception(pr.Error ?? "Failed to update field");
                }
                updated = true;
            }
        }
        return updated;
    }

    /// <summary>
    /// Names match ignoring case; the first match wins and null means the column is absent.
    /// </summary>
    protected virtual iMetaDataField? GetFieldFromTable(iMetaDataTable table, string name)
    {
        foreach(iMetaDataField imdf in table)
            if(string.Equals(imdf.Name, name, StringComparison.InvariantCultureIgnoreCase))
                return imdf;
        return null;
    }

    /// <summary>
    /// Handles each database column with no case-insensitive name match in requiredFields: it is
    /// logged when autoSchemaUpdateKeepFields is set, otherwise dropped. Returns true only when a
    /// drop was issued; a null result from MetaDataDropField counts as success.
    /// </summary>
    public virtual bool RemoveSuperfluousFields(iDBProvider dataAccessProvider, IDbConnection connection, iMetaDataTable requiredFields, iMetaDataTable imdt, bool autoSchemaUpdateKeepFields)
    {
        bool updated = false;
        foreach(iMetaDataField fieldInTable in imdt)
        {
            // Lets check whether the fields in the database contains other fields than those found in xml file...
            // This will delete fields not in the xml files
            bool validate = FindFieldInMetaDatTable(requiredFields, fieldInTable);
            if (!validate)
            {
                if (autoSchemaUpdateKeepFields)
                    dataAccessProvider.Log(@"Field " + fieldInTable.Name + @" can be dropped, but will be kept due to AutoSchemaUpdateKeepFields setting");
                else
                {
                    ProviderResult pr = dataAccessProvider.MetaDataDropField(connection, imdt, fieldInTable);
                    if (pr != null && !pr.OK)
                        throw new Exception(pr.Error ?? "Failed to delete field");
                    updated = true;
                }
            }
        }
        return updated;
    }

    protected virtual bool FindFieldInMetaDatTable(iMetaDataTable table, iMetaDataField fieldInTable)
    {
        foreach (iMetaDataField imdf in table)
            if (string.Equals(imdf.Name, fieldInTable.Name, StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }

    /// <summary>
    /// Checks the given instance against the validated set without first switching to table.Origin
    /// as ValidateSchema does.
    /// </summary>
    public bool IsValidated(iMetaDataTable table) => validated.Contains(table);

    public void ValidateSchemaInDB(iDBProvider provider, IDbConnection connection, iMetaDataTable table) => ValidateSchemaInDB(provider, connection, table, null);
    /// <summary>
    /// Runs the database comparison directly, without ValidateSchema's Origin handling, lock or
    /// validated bookkeeping, and discards whether anything changed.
    /// </summary>
    public void ValidateSchemaInDB(iDBProvider provider, IDbConnection connection, iMetaDataTable table, Action? onCreate) => ValidateAndUpdateSchema(provider, connection, table, onCreate);

    #region ValidateSchema
    /// <summary>
    /// Validate and Return Entity
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="provider"></param>
    /// <param name="entity"></param>
    /// <returns></returns>
    public T ValidateSchema<T>(iDBProvider provider, IDbConnection connection, T entity)
        where T: iEntity
    {
        ValidateSchema(provider, connection, entity.MetaDataTable);
        return entity;
    }
    /// <summary>
    /// Validate and Return Entity
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="provider"></param>
    /// <param name="entity"></param>
    /// <param name="onCreate"></param>
    /// <returns></returns>
    public T ValidateSchema<T>(iDBProvider provider, IDbConnection connection,T entity, Action onCreate)
        where T: iEntity
    {
        ValidateSchema(provider, connection, entity.MetaDataTable, onCreate);
        return entity;
    }

    public Query ValidateSchema(iDBProvider provider, IDbConnection connection, Query query) => ValidateSchema(provider, connection, query, null);
    public Query ValidateSchema(iDBProvider provider, IDbConnection connection, Query query, Action? onCreate)
    {
        // The query's own table is validated first, then each referenced table; ToList collects
        // the references before any of them is validated.
        ValidateSchema(provider,connection, query.Table, onCreate);
        foreach(iMetaDataTable imdt in query.ReferencedTables.ToList())
            ValidateSchema(provider, connection, imdt, onCreate);
        return query;
    }
    public virtual iMetaDataTable ValidateSchema(iDBProvider provider, IDbConnection connection, iMetaDataTable table) => ValidateSchema(provider, connection, table, null);
    /// <summary>
    /// Resolves the table to its Origin and returns at once if it is already validated. Otherwise,
    /// under a lock on this service, it sets automatic defaults, syncs the database schema, records
    /// the last modified time and marks the table validated. The check is repeated inside the lock
    /// so that two threads racing on one table do the work once.
    /// </summary>
    public virtual iMetaDataTable ValidateSchema(iDBProvider dbProvider, IDbConnection connection, iMetaDataTable table, Action? onCreate)
    {
        if (table.Origin != null)
            table = table.Origin;
        if (validated.Contains(table))
            return table; // No reason to do this twice. // some attributes might need revalidation

        lock (this)
        {
            if (validated.Contains(table))
                return table; // It has now been validated

            // This should honestly never happen
            iMetaDataTable? found = validated.FirstOrDefault(t => string.Equals(t.Name, table.Name, StringComparison.InvariantCultureIgnoreCase));
            if (found != null)
                throw new Exception($"Tablename {table.Name} is already used by object {found.Name}");

            // Cast requires every field to be a MetaDataField. Automatic Guid fields get a fresh
            // Guid and automatic DateTime fields the local time at the moment the default is
            // requested; other automatic types keep their existing GetDefault.
            foreach (MetaDataField field in table.Cast<MetaDataField>())
            {
                Type type = field.FieldType.NormalizeFieldType();
                if (field.Automatically)
                {
#pragma warning disable S2259 // Null pointers should not be dereferenced
                    if (type == typeof(Guid))
#pragma warning restore S2259 // Null pointers should not be dereferenced
                        field.GetDefault = () => Guid.NewGuid();
                    else if (type == typeof(DateTime))
                        field.GetDefault = () => DateTime.Now;
                }
            }
            if(!DisableAutoSchemaUpdates)
                ValidateSchemaInDB(dbProvider, connection, table, onCreate);

            // Read even when auto updates are disabled, and after any changes above, so the time
            // reflects the current table.
            var lastUpdateTime = dbProvider.TableModifiedDateTime(connection, table);
            table.SetLastUpdateTime(lastUpdateTime);

            // The table is added only after every step succeeds; if any step throws it stays
            // unvalidated and the next call tries again.
            validated.Add(table);
            return table;
        }
    }

    /// <summary>
    /// Populates the table with field information.
    /// </summary>
    /// <param name="table"></param>
    protected virtual bool ValidateAndUpdateSchema(iDBProvider dbProvider, IDbConnection connection,iMetaDataTable sourceTable, Action? onCreate)
    {
        // Either creates the missing table, calling onCreate only in that case, or reconciles its
        // columns. It then adds the table to the provider's MetaDataCollection, logs timings and
        // syncs indexes when an index provider exists. Each step that changed something adds one
        // to mods, so the result is true if creation, column changes, drops or index sync changed
        // anything.
        iMetaDataTable? databaseTable = GetSchemaFromDB(dbProvider, connection, sourceTable.Name);

        int mods = 0;
        DateTime timingTime = DateTime.Now; 
        if (databaseTable == null)
        {
            // Table does not exist!
            ProviderResult pr = dbProvider.CreateTableFromMetaData(connection, sourceTable, false);

            if (!pr.OK)
                throw new Exception("Failed to create new table: " + pr.Error);
            mods++;

            if (onCreate != null)
                onCreate();
        }
        else
        {
            // Lets check whether existing fields match defaults.
            if (ValidateExistingAndEqual(dbProvider, connection, sourceTable, databaseTable))
                mods++;

            // Lets check whether the fields in the database contains other fields than those found in xml file...
            // This will delete fields not in the xml files
            if (RemoveSuperfluousFields(dbProvider, connection, sourceTable, databaseTable, AutoSchemaUpdateKeepFields))
                mods++;
        }
        // Reached only when creation or reconciliation did not throw, so a failed table is never
        // added here.
        dbProvider.MetaDataCollection.Add(sourceTable);

        double elapsedMilliseconds = (DateTime.Now - timingTime).TotalMilliseconds;
        dbProvider.Log($"Validate schema {sourceTable.Name} took {elapsedMilliseconds}ms");


        timingTime = DateTime.Now;
        iDBProviderIndexes? iprovider = dbProvider.IndexProvider;
        if(iprovider != null)
        {
            List<iMetaDataIndex> existingIndexes = iprovider.GetIndexes(connection, sourceTable).ToList();

            // Requires sourceTable to be a MetaDataTable; SyncIndexes is given the indexes
            // currently in the database to compare against.
            if(((MetaDataTable)sourceTable).SyncIndexes(dbProvider, connection, existingIndexes))
                mods++;
        }
            
        elapsedMilliseconds = (DateTime.Now - timingTime).TotalMilliseconds;
        dbProvider.Log($"Validate indexes {sourceTable.Name} took {elapsedMilliseconds}ms. Updated={mods > 0}");
        return mods > 0;
    }

    #endregion ValidateSchema


    /// <summary>
    /// Tables this service has validated. It is a ConcurrentBag because ValidateSchema and
    /// IsValidated read it without the lock while another thread may be adding to it.
    /// </summary>
    private ConcurrentBag<iMetaDataTable> validated = new();

    public class MissingEntityTableAttributeException : Exception {}
}

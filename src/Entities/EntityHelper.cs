/*
 * Runs entity operations over one database connection and one provider: schema validation, saves
 * and deletes, counts and sums, fetches of single entities, collections, projections and single
 * fields, direct updates, last-modified checks, transactions and recursive lists. Instances come
 * from a static pool through Create, which sets the provider handler and schema service. The
 * connection is opened lazily on first read of Connection and then shared by every later call on
 * the same instance, including the transaction. Most operations build a Query, pass it through
 * ValidateSchema, and hand it to the provider with Connection and CommandTimeout. Dispose rolls
 * back an open transaction, raises OnDispose, disposes the connection and returns the instance to
 * its pool handler.
 */
using Microsoft.Extensions.Logging;
using System.Data;
using QuaraNo.Common;
using QuaraNo.Common.Pool;

namespace QuaraNo.Orm.Entities;

public class EntityHelper : IDisposable, PoolContainerObject<EntityHelper>
{
    /// <summary>
    /// Thrown by FetchEntity&lt;T&gt;(Query) when T's table is neither the query's table nor among
    /// its referenced tables.
    /// </summary>
    public class EntityTableNotReferencedException : Exception
    {
        public EntityTableNotReferencedException()
        {

        }
    }

    /// <summary>
    /// Passed to most provider commands; Clear puts it back to Default so a pooled instance does
    /// not keep an earlier caller's timeout.
    /// </summary>
    public virtual QueryCommandTimeout CommandTimeout { get; set; } = QueryCommandTimeout.Default;

    /// <summary>
    /// Null until Connection is first read; Dispose and the finalizer only dispose when it is set.
    /// </summary>
    private IDbConnection _connection;
    /// <summary>
    /// Set through SetPoolHandler; cleared right after ReturnToPool so a second Dispose does not
    /// return the instance twice.
    /// </summary>
    private ObjectPoolContainer<EntityHelper> _handler;

    public EntityHelper()
    {

    }

    public virtual void SetPoolHandler(ObjectPoolContainer<EntityHelper> pool)
    {
        _handler = pool;
    }

    public virtual bool HasPoolHandler => _handler != null;

    /// <summary>
    /// Resets only the dispose handlers, the connection reference and the timeout; the pool
    /// handler, provider handler, schema service and transaction flag are left as they are, and
    /// Create overwrites the provider handler and schema service on each reuse.
    /// </summary>
    public virtual void Clear()
    {
        OnDispose = null;
        _connection = null;
        CommandTimeout = QueryCommandTimeout.Default;
    }

    /// <summary>
    /// Static, so every Create call in the process draws from this one pool.
    /// </summary>
    private static GenericPoolContainer<EntityHelper> Pool = new GenericPoolContainer<EntityHelper>();

    public static EntityHelper Create()
    {
        // Uses the EntityProviderHandler registered in EntityProviderHelperManager.
        return Create(EntityProviderHelperManager.Get<EntityProviderHandler>());
    }

    public static EntityHelper Create(EntityProviderHandler handler)
    {
        // Checked before an instance is taken from the pool, so a missing provider throws without
        // using up a pooled object.
        if (handler.DataAccessProvider == null)
            throw new Exception("DataAccessProvider not set");
        return Create(handler, handler.SchemaService);
    }

    public static EntityHelper Create(EntityProviderHandler handler, EntitySchemaService schemaService)
    {
        var retVal = Pool.GetObject();
        retVal.ProviderHandler = handler;
        retVal.SchemaService = schemaService;
        return retVal;
    }

    /// <summary>
    /// Runs Dispose only when a connection was opened, so an unused instance that is collected is
    /// not returned to a pool.
    /// </summary>
    ~EntityHelper()
    {
        if (_connection != null)
            Dispose();
    }

    /// <summary>
    /// Order matters: the rollback runs on the still-open connection, OnDispose handlers run before
    /// the connection goes away, and the pool return happens last and also when no connection was
    /// ever opened.
    /// </summary>
    public virtual void Dispose()
    {
        if (_connection != null)
        {
            if (InTransaction)
            {
                Rollback();
                InTransaction = false;
            }
            if (OnDispose != null)
            {
                OnDispose();
                OnDispose = null;
            }
            if (_connection != null)
                _connection.Dispose();
            _connection = null;
        }
        if (_handler != null)
        {
            _handler.ReturnToPool(this);
            _handler = null;
        }

    }
    public event OnDisposeDelegate OnDispose;
    public delegate void OnDisposeDelegate();


    public virtual IDbConnection Connection
    {
        get
        {
            // The first read creates the connection from Provider.DbConnection and caches it;
            // every later read returns the same object until Dispose sets it back to null.
            return _connection ?? (_connection = Provider.DbConnection);
        }
    }

    public virtual bool TestConnection()
    {
        return Provider.TestConnection().OK;
    }


    public virtual EntityProviderHandler ProviderHandler { get; protected set; }
    public virtual EntitySchemaService SchemaService { get; protected set; }

    public virtual iDBProvider Provider
    {
        get
        {
            return ProviderHandler.DataAccessProvider;
        }
    }

    public virtual iMetaDataTable ValidateSchema(iMetaDataTable table)
    {
        // With this provider setting, validation gets its own connection that the using block
        // disposes, keeping it off the shared Connection; otherwise the shared Connection is used
        // and opened if needed. The other three ValidateSchema overloads follow the same pattern.
        if (Provider.UseSeperateConnectionOnSchemaValidation)
        {
            using (var newConnection = Provider.DbConnection)
            {
                return SchemaService.ValidateSchema(Provider, newConnection, table);
            }
        }
        else
        {
            return SchemaService.ValidateSchema(Provider, Connection, table);
        }
    }

    public virtual T ValidateSchema<T>() where T : iEntity, new()
    {
        // A fresh T is created only to hand its instance to the schema service; the service's
        // returned T is what the caller gets.
        var entity = new T();
        if (Provider.UseSeperateConnectionOnSchemaValidation)
        {
            using (var newConnection = Provider.DbConnection)
            {
                return SchemaService.ValidateSchema<T>(Provider, newConnection, entity);
            }
        }
        else
        {
            return SchemaService.ValidateSchema<T>(Provider, Connection, entity);
        }
    }

    public virtual T ValidateSchema<T>(T entity) where T : iEntity
    {
        if (Provider.UseSeperateConnectionOnSchemaValidation)
        {
            using (var newConnection = Provider.DbConnection)
            {
                return SchemaService.ValidateSchema<T>(Provider, newConnection, entity);
            }
        }
        else
        {
            return SchemaService.ValidateSchema<T>(Provider, Connection, entity);
        }
    }

    public virtual Query ValidateSchema(Query query)
    {
        if (Provider.UseSeperateConnectionOnSchemaValidation)
        {
            using (var newConnection = Provider.DbConnection)
            {
                return SchemaService.ValidateSchema(Provider, newConnection, query);
            }
        }
        else
        {
            return SchemaService.ValidateSchema(Provider, Connection, query);
        }
    }

    #region Save/Delete/Insert

    public virtual ProviderResult Save(iEntity entity)
    {
        // Read before the provider call, so the write-back below depends on whether the entity was
        // new when it was saved.
        bool isNew = entity.IsNew;
        // The table returned by validation, not entity.MetaDataTable itself, is what the provider
        // saves into.
        iMetaDataTable table = ValidateSchema(entity.MetaDataTable);
        var dirty = entity.GetFieldValueCollection();
        var retVal = Provider.Save(Connection, CommandTimeout, table, dirty);
        // Failure is returned rather than thrown; the entity then keeps its dirty state. Values
        // from the saved collection are copied back into new EntityBase entities only, and dirty
        // flags are reset only after a successful save.
        if (retVal.OK)
        {
            if (isNew)
            {
                if (entity is EntityBase)
                    ((EntityBase)entity).SetValueFromDataSource(dirty);
            }
            entity.ResetDirty();
        }
        return retVal;
    }

    /// <summary>
    /// Deletes by primary-key equality with the entity's current key value. Returns false, without
    /// touching the database, when the entity is not existing, and also returns false when the
    /// provider reports failure; no exception is thrown for that failure.
    /// </summary>
    public virtual bool Delete(iEntity entity)
    {
        bool retVal = false;
        if (entity.IsExisting)
        {
            var query = new Query();
            query.Table = entity.MetaDataTable;
            query.Conditions.Add(new Condition(query.Table.PrimaryKey, ConditionType.Equal, entity[query.Table.PrimaryKey]));
            ValidateSchema(query);
            retVal = Provider.Delete(Connection, CommandTimeout, query).OK;
        }
        return retVal;
    }

    #endregion


    #region COUNT
    public virtual int Count<T>() where T : iEntity, new()
    {
        var entity = new T();
        var query = new Query();
        query.Table = entity.MetaDataTable;
        // This overload validates the table only; the query itself goes straight to the provider.
        ValidateSchema(query.Table);
        return Provider.GetCount(Connection, CommandTimeout, query);
    }
    public virtual int Count<T>(ICondition condition) where T : iEntity, new()
    {
        return Count<T>(condition, null);
    }
    public virtual int Count<T>(ICondition condition, Join join) where T : iEntity, new()
    {
        var entity = new T();
        var query = new Query();
        query.Table = entity.MetaDataTable;
        if (condition != null) // else use select in fetch count
            query.Conditions.Add(condition);
        // With both condition and join null the query has only the table, so every row of it is
        // counted.
        if (join != null)
            query.AddJoin(join);
        return Count(query);
    }

    /// <summary>
    /// T takes no part here; this behaves like Count(Query).
    /// </summary>
    public virtual int Count<T>(Query query) where T : iEntity, new()
    {
        ValidateSchema(query);
        return Provider.GetCount(Connection, CommandTimeout, query);
    }

    public virtual int Count(Query query)
    {
        ValidateSchema(query);
        return Provider.GetCount(Connection, CommandTimeout, query);
    }

    public virtual int? Sum<T>(iEntityField entityField, ICondition condition) where T : iEntity, new()
    {
        // The table comes from the field's parent, not from T; an empty result gives null, since
        // SUM over no rows is NULL.
        var query = new Query().SetTable(entityField.Field.Parent).AddCondition(condition);
        ValidateSchema(query);
        return Provider.FetchListSingleField<int?>(Connection, CommandTimeout, entityField.Aggregation(FieldAggregation.Sum), query).FirstOrDefault();
    }

    #endregion

    #region FETCH RECORD

    /// <summary>
    /// Fetch an entity with the given condition
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="condition"></param>
    /// <returns></returns>
    public virtual T FetchEntity<T>(ICondition condition) where T : iEntity, new()
    {
        var entity = new T();
        var query = new Query();
        query.Table = entity.MetaDataTable;
        query.Conditions.Add(condition);
        // No order is set, so which matching row comes back is left to the database.
        query.Limit.MaxRows = 1;

        return FetchEntityByQuery(entity, query);
    }
    public virtual T FetchEntity<T>(ICondition condition, OrderByCollection order) where T : iEntity, new()
    {
        var entity = new T();
        var query = new Query();
        query.Table = entity.MetaDataTable;
        query.Conditions.Add(condition);
        if (order != null && order.Count > 0)
            query.OrderBy.Add(order);
        query.Limit.MaxRows = 1;

        return FetchEntityByQuery(entity, query);
    }
    public virtual T FetchEntity<T>(Query query) where T : iEntity, new()
    {
        var entity = new T();
        if (query.Table != entity.MetaDataTable && !query.ReferencedTables.Contains(entity.MetaDataTable))
            throw new EntityTableNotReferencedException();

        query = Query.Create(query.Parameters); // return row, prevent changing original

        query.Fields.Clear();
        // Without joins, or when FetchEntityWithDistict is unset or false (GetValueOrDefault gives
        // false for null), all fields of T's table are selected. Only with joins and the setting
        // true are primary-key fields wrapped in a Distinct aggregation while the rest are added
        // plainly.
        if (query.Parameters.Joins.IsEmpty())
            query.Fields.Add(entity.MetaDataTable);
        else if(!Provider.Settings.FetchEntityWithDistict.GetValueOrDefault())
            query.Fields.Add(entity.MetaDataTable);
        else
        {
            foreach (var f in entity.MetaDataTable)
                if (f.PrimaryKey)
                    query.Fields.Add(new MetaDataFieldWithAggregation() { Aggregation = FieldAggregation.Distinct, Field = f });
                else
                    query.Fields.Add(f);
        }


        // Overrides any paging the caller set, so at most the first row is fetched.
        query.Limit.StartRow = 0;
        query.Limit.MaxRows = 1;

        return FetchEntityByQuery(entity, query);
    }

    protected virtual T FetchEntityByQuery<T>(T entity, Query query) where T : iEntity, new()
    {
        ValidateSchema(query);
        return Provider.FetchEntity<T>(Connection, CommandTimeout, query);
    }

    #endregion

    #region FETCH COLLECTION

    public virtual List<T> FetchCollection<T>() where T : iEntity, new()
    {
        var entity = new T();
        // Validates through the entity overload; FetchEntitiesByQuery then validates the built
        // query again.
        ValidateSchema(entity);
        var query = new Query().SetTable(entity.MetaDataTable);

        return FetchEntitiesByQuery<T>(query);
    }

    public virtual List<T> FetchCollection<T>(ICondition conditions) where T : iEntity, new()
    {
        var entity = new T();
        ValidateSchema(entity);
        var query = new Query().SetTable(entity.MetaDataTable).AddCondition(conditions);
        return FetchEntitiesByQuery<T>(query);
    }

    public virtual List<T> FetchCollection<T>(OrderByCollection orderBy) where T : iEntity, new()
    {
        var entity = new T();
        // This overload skips the entity validation; the query is still validated in
        // FetchEntitiesByQuery.
        var query = new Query().SetTable(entity.MetaDataTable);
        if (orderBy != null)
            query.OrderBy.Add(orderBy);

        return FetchEntitiesByQuery<T>(query);
    }

    public virtual List<T> FetchCollection<T>(ICondition conditions, OrderByCollection orderBy) where T : iEntity, new()
    {
        var entity = new T();
        ValidateSchema(entity);
        var query = new Query().SetTable(entity.MetaDataTable);
        if (conditions != null)
            query.Conditions.Add(conditions);
        if (orderBy != null)
            query.OrderBy.Add(orderBy);
        return FetchEntitiesByQuery<T>(query);

    }

    public virtual List<T> FetchCollection<T>(Query query) where T : iEntity, new()
    {
        var entity = new T(); // to determine table
        // Works on a copy of the parameters. A table already set on the caller's query is kept,
        // and only a missing one is filled from T; the field list is always replaced by all fields
        // of T's table so rows map onto T.
        var q = Query.Create(query.Parameters);
        if (q.Table == null)
            q.Table = entity.MetaDataTable;
        q.Fields.Clear();
        q.Fields.Add(entity.MetaDataTable);

        return FetchEntitiesByQuery<T>(q);
    }

    public virtual List<T> FetchEntitiesByQuery<T>(Query query) where T : iEntity, new()
    {
        ValidateSchema(query);
        return Provider.FetchCollection<T>(Connection, CommandTimeout, query);
    }

    #endregion

    #region UPDATE
    public virtual int UpdateDirect<T>(iEntity entityValues, ICondition condition)
        where T : iEntity, new()
    {
        // The T type argument plays no part; table and values both come from entityValues.
        return UpdateDirect(entityValues.MetaDataTable, entityValues.GetFieldValueCollection(true), condition);
    }

    public virtual int UpdateDirect<T>(iEntity entityValues, Query query) where T : iEntity, new()
    {
        return UpdateDirect(entityValues.MetaDataTable, entityValues.GetFieldValueCollection(true), query);
    }

    public virtual int UpdateDirect(iMetaDataTable table, FieldValueCollection valueCollection, ICondition condition)
    {
        // An empty value collection returns 0 without a database call. A single condition is
        // wrapped in a ConditionCollection; one that already is a collection is used as is.
        if (valueCollection.IsEmpty())
            return 0;
        var query = Query.Create(new QueryParameters() { Table = table, Conditions = (condition is ConditionCollection ? condition as ConditionCollection : new ConditionCollection(condition)) });
        ValidateSchema(query);
        var result = Provider.Update(Connection, CommandTimeout, query, valueCollection);
        // On failure a ProviderException is thrown, built from the whole result when it carries an
        // exception and from the error text otherwise.
        if (result.OK)
            return result.AffectedRows;
        else if (result.Ex != null)
            throw new ProviderException(result);
        else
            throw new ProviderException(result.Error);
    }

    public virtual int UpdateDirect(iMetaDataTable table, FieldValueCollection valueCollection, Query query)
    {
        // A null or empty value collection returns 0 without a database call; otherwise the
        // caller's query is validated and sent as given.
        if (valueCollection != null && valueCollection.Count > 0) // if nothing to update dont do it
        {
            ValidateSchema(query);
            var result = Provider.Update(Connection, CommandTimeout, query, valueCollection);
            if (result.OK)
                return result.AffectedRows;
            else if (result.Ex != null)
                throw new ProviderException(result);
            else
                throw new ProviderException(result.Error);
        }
        return 0;
    }

    #endregion

    #region DELETE

    public virtual int DeleteEntities<T>() where T : iEntity, new()
    {
        ValidateSchema<T>();
        var entity = new T();
        // The query holds only the table and no condition.
        var query = new Query(entity.MetaDataTable);
        return DeleteEntities<T>(query);
    }
    public virtual int DeleteEntities<T>(ICondition condition) where T : iEntity, new()
    {
        ValidateSchema<T>();
        var entity = new T();
        var query = new Query(entity.MetaDataTable);
        query.Conditions.Add(condition is ConditionCollection ? condition as ConditionCollection : new ConditionCollection(condition));
        return DeleteEntities<T>(query);
    }
    /// <summary>
    /// Unlike UpdateDirect, failure rethrows the provider's own exception, or a plain Exception
    /// with the error text when there is none.
    /// </summary>
    public virtual int DeleteEntities<T>(Query query) where T : iEntity, new()
    {
        ValidateSchema(query);
        var result = Provider.Delete(Connection, CommandTimeout, query);
        if (result.OK)
            return result.AffectedRows;
        else if (result.Ex != null)
            throw result.Ex;
        else
            throw new Exception(result.Error);
    }

    #endregion

    #region LAST - UPDATE

    public virtual DateTime? ValidateLastModified(iEntity entity)
    {
        return ValidateLastModified(entity.MetaDataTable);
    }

    /// <summary>
    /// The cached time only moves forward. Example: cached 10:00 and database 10:05 give 10:05,
    /// stored and returned; database 09:55 returns 10:00 unchanged; a null database time makes the
    /// lifted comparison false and the cached value is returned.
    /// </summary>
    public virtual DateTime? ValidateLastModified(iMetaDataTable metaDataTable)
    {
        var time = TableLastModified(metaDataTable);
        if (time > metaDataTable.LastUpdateTime)
        {
            metaDataTable.SetLastUpdateTime(time.Value);
        }
        return metaDataTable.LastUpdateTime;
    }

    public virtual bool ValidateLastModifiedChanged(iEntity entity)
    {
        return ValidateLastModifiedChanged(entity.MetaDataTable);
    }

    public virtual bool ValidateLastModifiedChanged(iMetaDataTable metaDataTable)
    {
        // The counter is read before SetLastUpdateTime, whose return value is compared with it. A
        // null database time returns false and leaves the table untouched.
        var count = metaDataTable.UpdateCounter;
        var time = TableLastModified(metaDataTable);
        return time.HasValue ? (metaDataTable.SetLastUpdateTime(time.Value) != count) : false;
    }

    public virtual DateTime? TableLastModified(iEntity entity)
    {
        return TableLastModified(entity.MetaDataTable);
    }

    public virtual DateTime? TableLastModified(iMetaDataField imdt)
    {
        return TableLastModified(imdt.Parent);
    }

    /// <summary>
    /// Validates the table, then asks the provider on the shared Connection; no CommandTimeout is
    /// passed here.
    /// </summary>
    public virtual DateTime? TableLastModified(iMetaDataTable imdt)
    {
        ValidateSchema(imdt);
        return Provider.TableModifiedDateTime(Connection, imdt);
    }

    #endregion
    #region TRANSACTION

    /// <summary>
    /// Transactions do not nest: a second call before Commit or Rollback throws. The transaction
    /// starts on the shared Connection, opening it if needed, and both commit events are cleared so
    /// handlers left from an earlier transaction do not fire.
    /// </summary>
    public virtual EntityHelperTransAction Transaction()
    {
        // check active transaction
        if (InTransaction)
            throw new Exception("Allready in a transaction");

        // start transaction
        Provider.TransactionStart(Connection);

        InTransaction = true;
        // clear the events
        OnBeforeCommit = null;
        OnCommitSuccesfull = null;

        // return EntityHelperTransAction
        return new EntityHelperTransAction(this);
    }

    /// <summary>
    /// Handle returned by Transaction; disposing it while the helper is still in a transaction
    /// rolls back, so a using block left without Commit undoes the work.
    /// </summary>
    public class EntityHelperTransAction : IDisposable
    {
        public EntityHelperTransAction(EntityHelper helper)
        {
            EntityHelper = helper;
        }

        public EntityHelper EntityHelper { get; private set; }

        public void Commit()
        {
            EntityHelper.Commit();
        }

        public void Rollback()
        {
            EntityHelper.Rollback();
        }
        public void Dispose()
        {
            if (EntityHelper.InTransaction)
                Rollback();
        }
    }

    /// <summary>
    /// Changed only by Transaction, Commit, Rollback and Dispose.
    /// </summary>
    public virtual bool InTransaction { get; private set; }

    public delegate void OnCommit();

    public event OnCommit OnBeforeCommit;

    public event OnCommit OnCommitSuccesfull;

    /// <summary>
    /// OnBeforeCommit runs first; if it or the provider commit throws, InTransaction stays true and
    /// disposing the handle rolls back. OnCommitSuccesfull runs after InTransaction is false.
    /// Commit leaves both handlers attached until the next Transaction or Rollback clears them.
    /// </summary>
    public virtual void Commit()
    {
        if (!InTransaction)
            throw new Exception("Not in transaction");
        if (OnBeforeCommit != null)
            OnBeforeCommit();
        Provider.TransactionCommit(Connection);
        InTransaction = false;
        if (OnCommitSuccesfull != null)
            OnCommitSuccesfull();
    }

    public virtual void Rollback()
    {
        if (!InTransaction)
            throw new Exception("Not in transaction");

        Provider.TransactionRollback(Connection);
        InTransaction = false;

        // Clearing here keeps commit handlers of the rolled-back work from firing in a later
        // transaction.
        OnBeforeCommit = null;
        OnCommitSuccesfull = null;
    }
    #endregion

    #region Fetch with Delegate

    public virtual void FetchWithDelegate(Query query, FetchDelegate fetchCallback)
    {
        ValidateSchema(query);
        // Rows go to fetchCallback through the provider instead of being collected into a list.
        Provider.FetchWithCallback(Connection, CommandTimeout, query, fetchCallback);
    }
    #endregion

    #region Fetch with Projection

    public virtual List<T> FetchProjection<T>(EntityProjectorMapping<T> mapping) where T : new()
    {
        // The table is taken from the first mapping field's parent, so that field decides the
        // table for the whole projection. The condition and order overloads below also reject a
        // null argument before building their query.
        iMetaDataField f = mapping.Fields()[0];
        if (f == null)
            throw new Exception("Fetch projection cant determine table");
        var query = new Query();
        query.Table = f.Parent;
        query.AddField(mapping.Fields());
        return FetchProjection(mapping, query);
    }

    public virtual List<T> FetchProjection<T>(EntityProjectorMapping<T> mapping, ICondition conditions) where T : new()
    {
        if (conditions == null)
            throw new Exception("Fetch projection without a condition is not possible");
        iMetaDataField f = mapping.Fields()[0];
        if (f == null)
            throw new Exception("Fetch projection cant determine table");
        var query = new Query();
        query.Table = f.Parent;
        query.Conditions.Add(conditions);
        query.AddField(mapping.Fields());
        return FetchProjection(mapping, query);
    }

    public virtual List<T> FetchProjection<T>(EntityProjectorMapping<T> mapping, OrderByCollection orderBy) where T : new()
    {
        if (orderBy == null)
            throw new Exception("Fetch projection without an order is not possible");
        iMetaDataField f = mapping.Fields()[0];
        if (f == null)
            throw new Exception("Fetch projection cant determine table");
        var query = new Query();
        query.Table = f.Parent;
        query.AddField(mapping.Fields());
        query.OrderBy.Add(orderBy);
        return FetchProjection(mapping, query);
    }

    public virtual List<T> FetchProjection<T>(EntityProjectorMapping<T> mapping, Query query) where T : new()
    {
        // Mapping fields are added only when the copy's field list does not pass this check, so
        // fields the caller already set on the query are kept.
        var q = Query.Create(query.Parameters); // copy query!
        if (!q.Fields.ToList().Any(q.Fields.Contains))
            q.Fields.Add(mapping.Fields());
        ValidateSchema(q);
        return Provider.FetchProjection(Connection, CommandTimeout, mapping, q);
    }

    #endregion

    /// <summary>
    /// Searches nested collections depth-first and returns the field of the first Condition found;
    /// empty collections and other ICondition types give null.
    /// </summary>
    protected virtual iMetaDataField FetchFirstMetadataField(ICondition condition)
    {
        if (condition is ConditionCollection)
        {
            iMetaDataField f = null;
            foreach (ICondition c in (ConditionCollection)condition)
            {
                f = FetchFirstMetadataField(c);
                if (f != null)
                    return f;
            }

        }
        else if (condition is Condition)
            return condition.MetaDataField;
        return null;
    }

    public virtual List<T> FetchListSingleField<T>(iEntityField field)
    {
        var query = new Query();
        // Every FetchListSingleField overload takes the table from the field's parent and skips
        // null conditions or order before delegating to one of the two Query overloads.
        query.Table = field.Field.Parent;

        return FetchListSingleField<T>(field, query);
    }

    public virtual List<T> FetchListSingleField<T>(iMetaDataField field)
    {
        var query = new Query();
        query.Table = field.Parent;

        return FetchListSingleField<T>(field, query);
    }

    public virtual List<T> FetchListSingleField<T>(iEntityField field, ICondition conditions)
    {
        var query = new Query();
        query.Table = field.Field.Parent;
        if (conditions != null)
            query.Conditions.Add(conditions);

        return FetchListSingleField<T>(field, query);
    }

    public virtual List<T> FetchListSingleField<T>(iMetaDataField imdf, ICondition conditions)
    {
        var query = new Query();
        query.Table = imdf.Parent;
        if (conditions != null)
            query.Conditions.Add(conditions);

        return FetchListSingleField<T>(imdf, query);
    }

    public virtual List<T> FetchListSingleField<T>(iEntityField field, ICondition conditions, OrderByCollection orderby)
    {
        var query = new Query();
        query.Table = field.Field.Parent;
        if (conditions != null)
            query.Conditions.Add(conditions);
        if (orderby != null)
            query.OrderBy.Add(orderby);

        return FetchListSingleField<T>(field, query);
    }

    /// <summary>
    /// The iMetaDataField and iEntityField versions go to different provider overloads.
    /// </summary>
    public virtual List<T> FetchListSingleField<T>(iMetaDataField imdf, Query query)
    {
        ValidateSchema(query);
        return Provider.FetchListSingleField<T>(Connection, CommandTimeout, imdf, query);
    }

    public virtual List<T> FetchListSingleField<T>(iEntityField field, Query query)
    {
        ValidateSchema(query);
        return Provider.FetchListSingleField<T>(Connection, CommandTimeout, field, query);
    }

    #region utilities

    public virtual T CreateEntity<T>(Dictionary<iMetaDataField, object> values) where T : iEntity, new()
    {
        return Provider.CreateEntity<T>(values);
    }

    #endregion

    #region RecursiveList

    /// <summary>
    /// Same field for selection key and parent child
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="keyField"></param>
    /// <param name="pkField"></param>
    /// <param name="keyValue"></param>
    /// <returns></returns>
    public virtual List<T> RecursiveList<T>(iEntityField keyField, iEntityField pkField, object keyValue)
    {
        // The entity-field overloads unwrap each argument to its iMetaDataField and delegate to
        // the matching overload below.
        return RecursiveList<T>(keyField.Field, keyField.Field, pkField.Field, keyValue);
    }

    /// <summary>
    /// keyname = parent
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="selectedField"></param>
    /// <param name="keyField"></param>
    /// <param name="pkField"></param>
    /// <param name="keyValue"></param>
    /// <returns></returns>
    public virtual List<T> RecursiveList<T>(iEntityField selectedField, iEntityField keyField, iEntityField pkField, object keyValue)
    {
        return RecursiveList<T>(selectedField.Field, keyField.Field, pkField.Field, keyValue);
    }

    public virtual List<T> RecursiveList<T>(iEntityField selectedField, iEntityField keyField, iEntityField parentField, iEntityField childField, object keyValue)
    {
        return RecursiveList<T>(selectedField.Field, keyField.Field, parentField.Field, childField.Field, keyValue);
    }

    public virtual List<T> RecursiveList<T>(iEntityField selectedField, iEntityField keyField, iEntityField parentField, iEntityField childField, object keyValue, ICondition additionalCondition)
    {
        return RecursiveList<T>(selectedField.Field, keyField.Field, parentField.Field, childField.Field, keyValue, additionalCondition);
    }

    /// <summary>
    /// Same field for selection key and parent child
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="keyField"></param>
    /// <param name="pkField"></param>
    /// <param name="keyValue"></param>
    /// <returns></returns>
    public virtual List<T> RecursiveList<T>(iMetaDataField keyField, iMetaDataField pkField, object keyValue)
    {
        // Only the key field's parent table is validated. keyField is passed as selected, key and
        // parent field, with pkField as the child field; no CommandTimeout is passed to the
        // recursive query.
        ValidateSchema(keyField.Parent);
        return Provider.RecursiveList<T>(Connection, keyField, keyField, keyField, pkField, keyValue);
    }

    /// <summary>
    /// keyname = parent
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="selectedField"></param>
    /// <param name="keyField"></param>
    /// <param name="pkField"></param>
    /// <param name="keyValue"></param>
    /// <returns></returns>
    public virtual List<T> RecursiveList<T>(iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField pkField, object keyValue)
    {
        // selectedField is passed on separately while keyField still serves as both key and parent
        // field.
        ValidateSchema(keyField.Parent);
        return Provider.RecursiveList<T>(Connection, selectedField, keyField, keyField, pkField, keyValue);
    }

    public virtual List<T> RecursiveList<T>(iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue)
    {
        // Delegates with no additional condition.
        return RecursiveList<T>(selectedField, keyField, parentField, childField, keyValue, null);
    }

    public virtual List<T> RecursiveList<T>(iMetaDataField selectedField, iMetaDataField keyField, iMetaDataField parentField, iMetaDataField childField, object keyValue, ICondition additionalCondition)
    {
        ValidateSchema(keyField.Parent);
        return Provider.RecursiveList<T>(Connection, selectedField, keyField, parentField, childField, keyValue, additionalCondition);
    }

    #endregion


}

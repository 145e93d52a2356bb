namespace QuaraNo.Orm;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.Extensions.Logging;
using QuaraNo.Orm.Entities;

/// <summary>
/// Metadatatable class to provide field-level control and grouping for database access in a provider-neutral format.
/// <para>contains all properties of the table underlying an entity including column names and type and current
/// indexes defined for the table.</para>
/// <para>Generally not used directly, for entity sources, see <seealso cref="iEntity"/>.</para>
/// </summary>
public class MetaDataTable : iMetaDataTable, IEnumerable<iMetaDataField>, IEnumerable
{
    public class IndexItem
    {
        public MetaDataIndex? mdi;
    }

    public delegate void MetaDataSaveHandler(object sender, FieldValueEventArgs e);

    /// <summary>
    /// Provider engine used to source, destination and do DDL events that effect this metadata table.
    /// </summary>
    [IgnoreDataMember]
    public virtual iDBProvider? Provider 
    {
        // Returns whatever was assigned first. The setter accepts a value only while no provider
        // is attached; a second assignment throws, even if the same provider is passed again.
        get => this._provider;
        set
        {
            // Assigning null while no provider is attached leaves it unset, so a later assignment
            // still succeeds.
            if (this._provider == null)
            {
                this._provider = value;
            }
            else
            {
                throw new Exception($"Provider already set on metadata table {this.GetType()}");
            }
        }
    }

    public virtual iMetaDataTable? Origin => null;

    public virtual string? Database {get;}

    /// <summary>
    /// LastSaved holds DateTime ticks. Interlocked.Read keeps the 64-bit read whole on 32-bit
    /// hosts.
    /// </summary>
    public virtual DateTime LastUpdateTime => new DateTime(Interlocked.Read(in this._LastSaved));

    public virtual long SetLastUpdateTime() => SetLastUpdateTime(DateTime.Now);

    /// <summary>
    /// Moves the last-update time forward only. An older or equal value leaves it unchanged and
    /// returns the current counter without incrementing it.
    /// </summary>
    public virtual long SetLastUpdateTime(DateTime value)
    {
        var ticks = value.Ticks;

        // The exchange only succeeds while the stored value is still the one checked, so a racing
        // caller with an older value checks again and cannot move the time backward.
        long current;
        while(ticks > (current = Interlocked.Read(in this._LastSaved)))
        {
            if(Interlocked.CompareExchange(ref this._LastSaved, ticks, current) == current) //we want the latest
            {
                // The counter increments once per accepted newer time, so it counts forward moves
                // rather than calls.
                return Interlocked.Increment(ref this._updateCounter);
            }
        }

        return Interlocked.Read(in this._updateCounter);
    }

    public virtual long UpdateCounter => Interlocked.Read(in this._updateCounter);

    protected iDBProvider? _provider;
    private bool _systemtable;

    #region Constructors
    /// <summary>
    /// Default constructor.
    /// </summary>
    public MetaDataTable()
    {
    }

    /// <summary>
    /// <para>Create a new metadata table with sourcing information - the tablename</para>
    /// </summary>
    /// <param name="Name"></param>
    public MetaDataTable(string Name)
    {
        this.Name = Name;
    }

    /// <summary>
    /// <para>Create a new metadata table with sourcing information - the tablename</para>
    /// </summary>
    /// <param name="database"></param>
    /// <param name="Name"></param>
    public MetaDataTable(string database, string Name)
    {
        this.Database = database;
        this.Name = Name;
    }

    /// <summary>
    /// <para>Create a new metadata table with an optional version denoting a system table</para>
    /// </summary>
    /// <param name="Name"></param>
    /// <param name="systbl"></param>
    public MetaDataTable(string Name, bool systbl)
    {
        this.Name = Name;
        this._systemtable = systbl;
    }

    /// <summary>
    /// <para>Create a new metadata table with sourcing information - the tablename</para>
    /// </summary>
    /// <param name="Name"></param>
    /// <param name="fields"></param>
    public MetaDataTable(string Name, List<iMetaDataField> fields) : this(Name)
    {
        // Each field goes through Add, so it gets this table as Parent, and a duplicate throws
        // FieldExistsException partway through the loop.
        foreach ( iMetaDataField field in fields )
        {
            this.Add(field);
        }
    }
    #endregion

    public virtual MetaDataIndexCollection? Indexes
    {
        // The index collection is created lazily, so the getter never returns null unless a caller
        // assigns null through the setter.
        get => _Indexes ?? (_Indexes = new MetaDataIndexCollection());

        set => _Indexes = value;
    }

    #region Fields access
    public virtual iMetaDataField this[iEntityField refField]
    {
        get => this[refField.Field];
    }

    /// <summary>
    /// <para>Provide access to any field in the table definition by field reference.</para>
    /// <para>Throws a <see cref="FieldDoesNotExistException"/> if the field is not in the table definition.</para>
    /// </summary>
    /// <param name="Field">field to extract from the table definition</param>
    /// <returns>field from the metadata request</returns>
    public virtual iMetaDataField this[iMetaDataField Field]
    {
        get
        {
            // Matches with ==, which is reference equality unless iMetaDataField overrides it. A
            // different field instance with the same name is not found.
            var retVal = (from f in this._Fields
                          where f == Field
                          select f).FirstOrDefault();
            if(null == retVal)
            {
                //this method requests a certain field name so thats presumably as user expects it
                throw new FieldDoesNotExistException(Field.Name);
            }
            return retVal;
        }
    }

    /// <summary>
    /// <para>Provide access to any field in the table definition by field name.</para>
    /// <para>Throws a <see cref="FieldDoesNotExistException"/> if the field is not in the table definition.</para>
    /// </summary>
    /// <param name="fieldname">field to extract from the table definition</param>
    /// <returns>field from the metadata request</returns>
    /// <exception cref="FieldDoesNotExistException">
    /// Thrown when the requested field is not defined in <see cref="MetaDataTable"/>.
    /// </exception>
    public virtual iMetaDataField this[string fieldname]
    {
        get
        {
            if(string.IsNullOrEmpty(fieldname))
            {
                throw new Exception("Requested a field from metadatatable without a name");
            }


            foreach(var mdf in this._Fields)
            {
                // The name lookup ignores case, so "Id" and "ID" resolve to the same field.
                if(string.Equals(mdf.Name, fieldname, StringComparison.OrdinalIgnoreCase))
                {
                    return mdf;
                }
            }

            throw new FieldDoesNotExistException(fieldname);
        }
    }

    /// <summary>
    /// <para>Provide access to any field in the table definition by field position</para>
    /// <para>Throws a <see cref="FieldDoesNotExistException"/> if the index is outside the range </para>
    ///  </summary>
    /// <param name="Index">field index to extract from the table definition</param>
    /// <returns>field from the metadata request</returns>
    /// <exception cref="FieldDoesNotExistException">
    /// Thrown when the requested field is not defined in <see cref="MetaDataTable"/>.
    /// </exception>
    public virtual iMetaDataField this[int Index]
    {
        get
        {
            iMetaDataField? retVal = null;
            // Only the upper bound is checked. A negative index reaches the list and throws
            // ArgumentOutOfRangeException, not FieldDoesNotExistException.
            if(this._Fields.Count > Index)
            {
                retVal = this._Fields[Index];
            }
            else
            {
                throw new FieldDoesNotExistException(Index);
            }
            return retVal;
        }
    }

    /// <summary>
    /// Gets the <see cref="iMetaDataField"/> that has the specified name.
    /// </summary>
    /// <param name="Fieldname">
    /// The field name to match.
    /// </param>
    /// <returns>
    /// The matching <see cref="iMetaDataField"/> instance, or <c>null</c> if no match exists.
    /// </returns>
    protected virtual iMetaDataField? GetField(string Fieldname)
    {
        if(string.IsNullOrEmpty(Fieldname))
        {
            throw new ArgumentException("Field name is missing");
        }

        // Unlike the indexer, this returns null on a miss instead of throwing.
        return (from f in this._Fields
                where string.Compare(f.Name, Fieldname, true) == 0
                select f).FirstOrDefault();
    }
    #endregion

    /// <summary>
    /// Updates the Indexes collection by enumerating all indexes defined on the passed table name.     
    /// </summary>
    public virtual ProviderResult RefreshIndexes(System.Data.IDbConnection connection)
    {
        var pr = new ProviderResult(false);

        if(this.Provider != null)
        {
            // Clears the cached indexes before the reload. If the provider does not implement
            // iDBProviderIndexes, the next read of Indexes returns a new empty collection, and the
            // result still reports OK.
            this._Indexes = null;
            if(this.Provider is iDBProviderIndexes idxprov)
            {
                this._Indexes = idxprov.GetIndexes(connection, this);
            }

            pr.OK = true;
        }
        else
        {
            pr.OK = false;
            pr.Error = ("Table " + this.Name + " has no attached provider");
        }

        return pr;
    }

    /// <summary>
    /// Drop, Create and exiting and requested indexes
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="connection"></param>
    /// <param name="existingIndexes">List of existing indexes in the database</param>
    /// <returns>true if indexes were changed in database</returns>
    public virtual bool SyncIndexes(iDBProvider provider, IDbConnection connection, List<iMetaDataIndex> existingIndexes)
    {
        var indexProvider = provider.IndexProvider;

        if(indexProvider == null)
        {
            return false;
        }

        // Compares the indexes declared on this table against the ones passed in as existing in
        // the database.
        return SyncIndexes(provider, indexProvider, connection, this, existingIndexes, this.Indexes.ToList());
    }

    /// <summary>
    /// Runs in two passes: first it creates or recreates each requested index, then it drops
    /// existing indexes that were not requested. Primary keys are skipped in both passes. A failed
    /// create or drop in the first pass throws OrmException; a failed drop in the second pass is
    /// ignored and not counted. Returns true when at least one change succeeded.
    /// </summary>
    protected static bool SyncIndexes(iDBProvider provider
        , iDBProviderIndexes indexProvider
        , IDbConnection connection
        , iMetaDataTable imdt
        , List<iMetaDataIndex> existingIndexes
        , List<iMetaDataIndex> requestedIndexes)
    {
        // Opens the connection if needed but never closes it, so the caller keeps ownership of the
        // connection.
        if(connection.State != ConnectionState.Open)
        {
            connection.Open();
        }

        int nIndexChanges = 0;

        foreach(var index in requestedIndexes)
        {
            //primary key is created during table creation
            if(index.Type != eMetaDataIndexType.Primary)
            {
                // Names are compared ignoring case, as in the drop pass below.
                var existingIndex = (from i in existingIndexes
                                     where string.Equals(i.Name, index.Name, StringComparison.OrdinalIgnoreCase)
                                     select i).FirstOrDefault();

                if(existingIndex == null)
                {
                    provider.Logger?.LogInformation("Create index " + index.Name);
                    var pr = indexProvider.Indexes.Add(connection, imdt, index);
                    if(!pr.OK)
                    {
                        throw new OrmException(pr.Error);
                    }

                    ++nIndexChanges;
                }
                else
                {
                    // The hash comparison decides whether the definition changed. Any difference
                    // leads to a drop followed by an add.
                    if(existingIndex.GetHash() != index.GetHash())
                    {
                        if(provider.Logger != null)
                            provider.Logger?.LogInformation("Drop and recreate index " + index.Name);
                        // The old index is dropped before the new one is added, because both share
                        // a name. If the add then fails, the table is left without that index.
                        var pr = indexProvider.Indexes.Drop(connection, imdt, existingIndex);
                        if(!pr.OK)
                        {
                            throw new OrmException(pr.Error);
                        }

                        pr = indexProvider.Indexes.Add(connection, imdt, index);
                        if(!pr.OK)
                        {
                            throw new OrmException(pr.Error);
                        }

                        ++nIndexChanges;
                    }
                }
            }
        }

        // With an empty requested list, every non-primary existing index is dropped.
        foreach(var existingIndex in existingIndexes)
        {
            if(existingIndex.Type != eMetaDataIndexType.Primary)
            {
                var index = (from i in requestedIndexes
                             where string.Equals(i.Name, existingIndex.Name, StringComparison.OrdinalIgnoreCase)
                             select i).FirstOrDefault();

                if(index == null)
                {
                    provider.Logger?.LogInformation("Drop index " + existingIndex.Name);
                    var pr = indexProvider.Indexes.Drop(connection, imdt, existingIndex);
                    if(pr.OK)
                    {
                        ++nIndexChanges;
                    }
                }
            }
        }

        return nIndexChanges > 0;
    }

    /// <summary>
    /// Indicates whether the specified field name exists in this metadata table.
    /// </summary>
    /// <param name="Fieldname">The field name to test.</param>
    /// <returns>
    /// true if a field with the specified name exists; otherwise, false.
    /// </returns>
    public virtual bool Contains(string Fieldname)
    {
        foreach(var mdf in this._Fields)
        {
            // Throws NullReferenceException if Fieldname is null, because ToLower is called on it.
            if(mdf.Name.ToLower() == Fieldname.ToLower())
                return true;
        }

        return false;
    }

    /// <summary>
    /// Indicates whether the specified metadata field is present in this metadata table.
    /// </summary>
    /// <param name="field">The metadata field to test for membership.</param>
    /// <returns>
    /// true if the specified field is present; otherwise, false.
    /// </returns>
    public virtual bool Contains(iMetaDataField field)
    {
        foreach(var mdf in this._Fields)
        {
            if(mdf == field)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the field in the table metadata that is provided as primary key - there may be none!
    /// </summary>
    public virtual MetaDataField? PrimaryKey
    {
        get
        {
            // Returns the first primary-key field in field order, so only one key is reported even
            // if several fields are flagged. The result is null when the match is not a
            // MetaDataField.
            foreach ( var mdf in this )
            {
                if ( mdf.PrimaryKey )
                {
                    return mdf as MetaDataField;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Returns a collection containing the  unique Name attribute of all fields lowercased
    /// </summary>
    public virtual ICollection FieldNames
    {
        get
        {
            var list = new System.Collections.ArrayList();
            foreach ( var mdf in this._Fields )
            {
                // Names are lowercased, so a lookup against this collection must use lowercase
                // too.
                list.Add(mdf.Name.ToLower());
            }
            return list;
        }
    }

    #region Adding to the metadata

    /// <summary>
    /// Imports metadata fields from another list to this collection
    /// </summary>
    /// <param name="Fields"></param>
    /// <returns></returns>
    public MetaDataTable Add(List<iMetaDataField> Fields)
    {
        foreach ( iMetaDataField f in Fields )
        {
            this.Add(f);
        }
        return this;
    }

    /// <summary>
    /// Add Metadata Field
    /// <para>Adds a new metadata field</para>
    /// </summary>
    /// <param name="Field">iMetaDataField</param>
    /// <returns>this instance for chaining</returns>
    public MetaDataTable Add(iMetaDataField Field)
    {
        // The duplicate check uses the list's equality, not the field name. Two distinct fields
        // that share a name are both accepted.
        if(this._Fields.Contains(Field))
        {
            throw new FieldExistsException();
        }
        // Parent is set before the field is added, so the field points back to this table as soon
        // as it is in the list.
        Field.Parent = this;
        this._Fields.Add(Field);
        return this;
    }

    /// <summary>
    /// Add Metadata Field with name and type
    /// <para>Adds a new metadata field with specified name and type</para>
    /// </summary>
    /// <param name="Name">Name</param>
    /// <param name="Type"></param>
    /// <returns>this instance for chaining</returns>
    public MetaDataTable Add(string Name, System.Type Type)
    {
        return this.Add(new MetaDataField(Name, Type));
    }

    /// <summary>
    /// Add Metadata Field with name and type
    /// <para>Adds a new metadata field with specified name and type</para>
    /// </summary>
    /// <param name="Name">Name</param>
    /// <param name="Type"></param>
    /// <param name="AutoGenerated"></param>
    /// <returns>this instance for chaining</returns>
    public MetaDataTable Add(string Name, System.Type Type, bool AutoGenerated)
    {
        return this.Add(new MetaDataField(Name, Type, AutoGenerated));
    }

    /// <summary>
    /// Add Metadata Field with name and type
    /// <para>Adds a new metadata field with specified name and type</para>
    /// </summary>
    /// <param name="Name">Name</param>
    /// <param name="Type"></param>
    /// <param name="AutoGenerated"></param>
    /// <param name="NotNull"></param>
    /// <returns>this instance for chaining</returns>
    public MetaDataTable Add(string Name, System.Type Type, bool AutoGenerated, bool NotNull)
    {
        return this.Add(new MetaDataField(Name, Type, AutoGenerated, NotNull));
    }

    /// <summary>
    /// Add Metadata Field with name, type and length
    /// <para>Adds a new metadata field with specified name and type</para>
    /// </summary>
    /// <param name="Name">Name</param>
    /// <param name="Type"></param>
    /// <param name="Length">Length</param>
    /// <returns>this instance for chaining</returns>
    public MetaDataTable Add(string Name, System.Type Type, int Length)
    {
        return this.Add(new MetaDataField(Name, Type, Length));
    }

    /// <summary>
    /// Add Metadata Field
    /// <para>Adds a new metadata field</para>
    /// </summary>
    /// <param name="Name">Name</param>
    /// <param name="Type"></param>
    /// <param name="AutoGenerated"></param>
    /// <param name="NotNull"></param>
    /// <param name="PrimaryKey"></param>
    /// <returns>this instance for chaining</returns>
    public MetaDataTable Add(string Name, System.Type Type, bool AutoGenerated, bool NotNull, bool PrimaryKey)
    {
        var mdf = new MetaDataField(Name, Type, AutoGenerated, NotNull, PrimaryKey);
        return this.Add(mdf);
    }

    public MetaDataTable Add(string Name, System.Type Type, bool NotNull, EnumContainer enumtype)
    {
        var mdf = new MetaDataField(Name, Type, NotNull, enumtype);
        return this.Add(mdf);
    }

    /// <summary>
    /// Expressions are checked for duplicates by name, ignoring case, unlike Add(iMetaDataField)
    /// which checks by equality.
    /// </summary>
    public MetaDataTable Add(MetaDataExpression expression)
    {
        //create an expression to be treated as a field on update, select etc without creating an entitiyfield
        foreach (var mdf in this._Fields)
        {
            if (string.Compare(mdf.Name, expression.Name, true) == 0)
            {
                throw new FieldExistsException();
            }
        }
        expression.Parent = this;
        this._Fields.Add(expression);
        return this;
    }
    #endregion

    public virtual bool SystemTable
    {
        get => this._systemtable;
    }

    /// <summary>
    /// Gets the name of the underlying table.
    /// </summary>
    public virtual string Name
    {
        get => this._Name;
        // The stored name is normalised through Slim and LettersDigitsOnly('_'), so Name may
        // differ from the string passed to the constructor.
        protected set => this._Name = value.Slim().LettersDigitsOnly('_');
    }

    /// <summary>
    /// Returns the number of fields defined in the metadata for the table
    /// </summary>
    public virtual int Count => this._Fields.Count;

    /// <summary>
    /// Create a base value collection for this table - is used to create 
    /// rows of new entities and has type information that can validate 
    /// any new value into the field.
    /// <para>Is also base for all collections derived from the metadata.</para>
    /// </summary>
    /// <returns></returns>
    public virtual FieldValueCollection GetFieldValueCollection()
    {
        return new FieldValueCollection(this);
    }

    /// <summary>
    /// Resets the indexes as well, so the next read of Indexes returns an empty collection.
    /// </summary>
    public virtual void Clear()
    {
        this._Fields.Clear();
        this._Indexes = null;
    }

    public virtual List<iMetaDataField> ToList()
    {
        // Returns a copy, so changing the returned list does not change the table.
        return new List<iMetaDataField>(this._Fields);
    }

    #region private
    private List<iMetaDataField> _Fields = new List<iMetaDataField>();
    protected string _Name = "";
    private MetaDataIndexCollection? _Indexes = null;

    private long _LastSaved;
    private long _updateCounter;
    #endregion

    #region IEnumerable<iMetaDataField> Members

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerator<iMetaDataField> GetEnumerator()
    {
        return this._Fields.GetEnumerator();
    }
    #endregion

    #region IEnumerable Members
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
    #endregion
}

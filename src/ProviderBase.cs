namespace QuaraNo.Orm;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.Extensions.Logging;
using QuaraNo.Orm.Entities;

/// <summary>
/// Base class for all database providers.
/// </summary>
public abstract partial class ProviderBase
{
    protected MetaDataCollection? _MetaDataCollection;

    public iDBProvider? Parent { get; set; }

    /// <summary>
    /// Provide features for use by entities generated on the provider.
    /// </summary>
    public IProviderFeatures? Features { get; set; }

    /// <summary>
    /// <para>provide settings for the current connection provider</para>
    /// </summary>
    public virtual ProviderSettings? Settings { get; set; }

    public Microsoft.Extensions.Logging.ILogger? Logger { get; set; }
    
    /// <summary>
    /// <para>Provide a rich logging feature for provider classes</para>
    /// </summary>
    public void Log(string message)
    {
            Logger?.LogInformation(message);
    }

    /// <summary>
    /// When true, schema updates are disabled for this provider.
    /// </summary>
    public virtual bool DisableSchemaUpdates { get; set; }

    /// <summary>
    /// Debugging aid to log the command text and the values of its parameters.
    /// </summary>
    /// <param name="command">IDbCommand interface containing a command about to be issued.</param>
    public virtual void DebugCommand(System.Data.IDbCommand command)
    {
        if(this.Logger == null) return;

        var sb = new StringBuilder();

        foreach(System.Data.IDbDataParameter parameter in command.Parameters)
        {
            // Each parameter becomes a "set name:=value;" line followed by a comment holding the
            // raw value and its type, so the logged text can be replayed by hand.
            sb.AppendLine($"set {parameter.ParameterName}:={this.DebugValueForParameter(parameter.Value)}; # {parameter.Value} ({parameter.Value?.GetType()})");
        }

        sb.AppendLine(command.CommandText);
        this.Log(sb.ToString());
    }
  
    protected virtual string DebugValueForParameter(object? value)
    {
        // Null and DBNull.Value are both written as NULL.
        if(value == null || value == DBNull.Value) return "NULL";

        switch(Type.GetTypeCode(value.GetType()))
        {
            case TypeCode.Boolean:
                return (bool)value ? "true" : "false";

            case TypeCode.Object:
                // Guid is the only object type written out by value. Other objects are logged as a
                // fixed placeholder string.
                return value.GetType().NormalizeFieldType() == typeof(Guid)
                       ? value.ToString()
                       : "\"Object as type is not supported\"";

            case TypeCode.DateTime:
                // Fractions of a second and the DateTimeKind are dropped in this output.
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");

            case TypeCode.Char:
            case TypeCode.String:
                // Quotes are not escaped, so a value that contains a quote gives ambiguous log
                // text.
                return $"'{value}'";

            default:
                // Uses the invariant culture so that numbers always print with a dot as the
                // decimal separator.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", value);
        }
    }

    /// <summary>
    /// Used by query command to jiggle the parameter string into the database so that
    /// the provider can easily substitute - MySql = ?, OLE = @, etc
    /// </summary>
    private string _ParameterSymbol = "@";

    public string ParameterSymbol => this._ParameterSymbol;

    /// <summary>
    /// GetConversionType - determine if we're reading nullable types and return the right type
    /// </summary>
    /// <param name="field"></param>
    /// <returns></returns>
    protected virtual Type GetConversionType(iMetaDataField field)
    {
        // Throws NullReferenceException if Settings has not been assigned.
        if(this.Settings.ReadNullableTypes)
        {
            return field.GetNullableType();
        }
        else
        {
            return field.GetRealType();
        }
    }

    public virtual System.Data.IDbCommand UpdateCommandTimeout(System.Data.IDbConnection connection, System.Data.IDbCommand command, QueryCommandTimeout commandTimeout)
    {
        // Only Long changes the command. Default and any other value leave the command's timeout
        // as it is.
        if (commandTimeout != QueryCommandTimeout.Default)
        {
            if (commandTimeout == QueryCommandTimeout.Long)
            {
                // When CommandTimeoutLong is null, the command keeps its existing timeout.
                if (this.Settings.CommandTimeoutLong is int timeout)
                {
                    command.CommandTimeout = timeout;
                }
            }
        }
        return command;
    }

    /// <summary>
    /// Sets a field value on the entity as a value coming from the data source.
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="field"></param>
    /// <param name="value"></param>
    /// <returns>false if the supplied entity is not an <see cref="EntityBase" />.</returns>
    protected virtual bool SetDataSourceValue(iEntity entity, iMetaDataField field, object? value)
    {
        var e = entity as EntityBase;
        return e?.SetValueFromDataSource(field, value) ?? false;
    }

    protected virtual bool SetDataSourceValue(FieldValue? fieldValue)
    {
        if(fieldValue == null) return false;
        // This is an assignment, not a comparison. It marks the value as coming from the data
        // source and always returns true for a non-null value.
        return fieldValue.ValueFromDatasource = true;
    }

    protected bool IsDataSourceValue(FieldValue? fieldValue)
    {
        if(fieldValue == null) return false;
        return fieldValue.ValueFromDatasource;
    }

    public virtual T CreateEntity<T>(Dictionary<iMetaDataField, object?> values) where T : iEntity, new()
    {
        T result = new T();

        result.SetValues(values);

        var metaDataField = result.MetaDataTable.PrimaryKey;

        if (metaDataField != null)
        {
            // The primary key is marked as a data-source value only when it is present and not
            // null, so Save later treats the entity as existing and updates it.
            var value = values.ContainsKey(metaDataField) ? values[metaDataField] : null;
            
            if(value != null)
            {
                var e = result as EntityBase;
                e?.SetValueFromDataSource(metaDataField, value);
            }
        }

        return result;
    }

    /// <summary>
    /// Inserts or updates the values depending on whether the primary key comes from the data source
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="commandTimeout"></param>
    /// <param name="metaData"></param>
    /// <param name="values"></param>
    /// <returns></returns>
    public virtual ProviderResult Save(System.Data.IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values)
    {
        var result = new ProviderResult(false);

        // An update is chosen only when the primary key is non-null and was read from the data
        // source. A key set by the caller, or no key at all, leads to an insert.
        var pk = values[metaData.PrimaryKey];
        var isNewEntity = pk?.isNull ?? true;
        var isDataSourceValue = this.IsDataSourceValue(pk);

        if(!isNewEntity 
           && isDataSourceValue)
        {
            this.SqlUpdate(connection, commandTimeout, metaData, values, result);
        }
        else
        {
            this.SqlInsert(connection, commandTimeout, metaData, values, result);
        }

        if(result.OK)
        {
            // The table's last-update time moves only after a successful insert or update.
            metaData.SetLastUpdateTime();
        }

        return result;
    }

    /// <summary>
    /// Fills in defaults for Automatically fields whose value is null. Returns only the values it
    /// changed, or null when nothing changed.
    /// </summary>
    protected virtual List<FieldValue>? SetDefaultValues(iMetaDataTable metaData, FieldValueCollection values)
    {
        List<FieldValue>? fields = null;

        foreach(var field in metaData.Where(m => m.Automatically))
        {
            var fv = values[field];
            // The indexer adds a field that has no entry in the collection, so fv is never null.
            if(fv?.Value == null || fv.isNull)
            {
                if(field.GetDefault != null)
                {
                    fv.Value = field.GetDefault();
                    (fields ?? (fields = new List<FieldValue>())).Add(fv);
                }
            }
        }

        return fields;
    }

    public virtual bool ValidateFieldNameAllowed(iMetaDataField? field)
    {
        return this.ValidateFieldNameAllowed(field?.Name);
    }

    public virtual bool ValidateFieldNameAllowed(string? fieldname)
    {
        if(string.IsNullOrEmpty(fieldname)) return false;
        // Requires at least two characters: a letter or underscore first, then letters, digits or
        // underscores, in either case. For example "a" fails and "a1" passes.
        if(!this.FieldNameValidator.IsMatch(fieldname)) return false;
        return true;
    }

    public virtual bool UseSeperateConnectionOnSchemaValidation { get; set; } = true;

    public virtual Regex FieldNameValidator { get; } = new Regex("^[a-z_]{1}[a-z0-9_]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public virtual string? DatabaseName { get; private set; }

    public virtual string? ConnectionString {  get; private set; }

    protected void SetConnection(string connectionString, string? databaseName)
    {
        this.ConnectionString = connectionString;
        this.DatabaseName = databaseName;
    }

    /// <summary>
    /// Writes the values as a new row; the provider reports the outcome in result.
    /// </summary>
    protected abstract void SqlInsert(System.Data.IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values, ProviderResult result);

    /// <summary>
    /// Writes the changed values to the row of the primary key; the outcome goes in result.
    /// </summary>
    protected abstract void SqlUpdate(System.Data.IDbConnection connection, QueryCommandTimeout commandTimeout, iMetaDataTable metaData, FieldValueCollection values, ProviderResult result);

    #region constructors

    /// <summary>
    /// Construct a provider base
    /// </summary>
    public ProviderBase()
    {
    }

    public ProviderBase(string parameterSymbol)
    {
        _ParameterSymbol = parameterSymbol;
    }
    #endregion
}

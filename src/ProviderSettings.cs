namespace QuaraNo.Orm;

using System.Collections.Generic;
using QuaraNo.Common;

// provider settings bag
public class ProviderSettings
{
    public string ConnectionString { get; set; }
    
    /// <summary>
    /// Used to configure non-standard metadata sources such as use xml schema or use mssql schema.
    /// </summary>
    public Dictionary<string, object>? AdditionalSettings { get; set; }

    /// <summary>
    /// The provider (context) that fetched and updated all metadata for the entity.
    /// </summary>
    public string? EntityDataProvider { get; set; }

    /// <summary>
    /// The namepace under which this entity was created.
    /// </summary>
    public string? EntityNamespace { get; set; }

    public bool DebugSql { get; set; }

    /// <summary>
    /// Disables automatic schema updates when true.
    /// </summary>
    public bool DisableAutoSchemaUpdates { get; set; }

    /// <summary>
    /// When validating schema in the database context, check the last-updated time stamp
    /// Default value TRUE.
    /// </summary>
    [ConfigurationSetting(AppSetting = "CheckTableLastModified", DefaultValue = true)]
    public bool CheckTableLastModified { get; set; }

    /// <summary>
    /// Number of seconds to wait when connecting to the database before abandoning the connection.
    /// </summary>
    public int? ConnectionTimeout { get; set; }

    /// <summary>
    /// Length of time in seconds to allow a command to execute before abandoning the command. This is set in the IDbCommand object.
    /// </summary>
    public int? CommandTimeout { get; set; }

    public bool ReadNullableTypes { get; set; }

    /// <summary>
    /// When fetching using fetchEntity flips select statement to a SELECT DISTINCT
    /// <para>TRUE, FALSE or Not Set/Null</para>
    /// </summary>
    [ConfigurationSetting(AppSetting = "FetchEntityWithDistinct", DefaultValue = false)]
    public bool? FetchEntityWithDistict { get; set; }

    /// <summary>
    /// Long-running commands can use this command timeout tells the command to wait this long before abandoning the command. This is set in the IDbCommand object if the QueryCommandTimeout parameter passed to the command is set to QueryCommandTimeout.Long.
    /// </summary>
    public int? CommandTimeoutLong { get; set; } = 900; //timout of 900=15 minutes, 1800=30 minutes
}

/*
 * Shared xUnit fixture for the "Database" collection, built once for all tests that join that
 * collection. The constructor reads the connection string from the environment and builds a
 * provider that logs into ListLogger. It then drops every table in the database and registers an
 * EntityProviderHandler for the provider. Sql runs raw statements outside the provider.
 */
using Microsoft.Extensions.Logging;
using MySqlConnector;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.MySql;
using Xunit;

namespace Backend.Tests;

/// <summary>
/// The MariaDB named by ORM_CONNECTION_STRING, emptied once, with a registered provider handler.
/// </summary>
public class Database
{
    public Database()
    {
        ConnectionString = Environment.GetEnvironmentVariable("ORM_CONNECTION_STRING")
            ?? throw new InvalidOperationException("ORM_CONNECTION_STRING is not set; run the tests with test.sh");
        Provider = NewProvider();
        Provider.Logger = Log;
        // Every table found is dropped before any test runs, so tests start from an empty
        // database.
        using (var connection = Provider.DbConnection)
        {
            foreach (var name in Provider.GetTableNames(connection))
                Provider.DropTable(connection, new MetaDataTable(name));
        }
        EntityProviderHelperManager.Register(new EntityProviderHandler(Provider));
    }

    public string ConnectionString { get; }

    public MySqlProvider Provider { get; }

    public ListLogger Log { get; } = new ListLogger();

    /// <summary>
    /// Each call gives a separate provider with its own transaction table, using the same
    /// connection string.
    /// </summary>
    public MySqlProvider NewProvider() => new MySqlProvider(new ProviderSettings { ConnectionString = ConnectionString });

    /// <summary>
    /// Runs SQL on a connection of its own, as another program would.
    /// </summary>
    public object Sql(string sql)
    {
        using var connection = new MySqlConnection(ConnectionString);
        connection.Open();
        // Returns the first column of the first row, or null when the query yields no rows.
        return new MySqlCommand(sql, connection).ExecuteScalar();
    }
}

[CollectionDefinition("Database")]
public class DatabaseCollection : ICollectionFixture<Database>
{
}

public class ListLogger : ILogger
{
    public List<string> Messages { get; } = new List<string>();

    public IDisposable BeginScope<TState>(TState state) => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        // The lock keeps concurrent log calls from writing to the list at the same time.
        lock (Messages)
            Messages.Add(formatter(state, exception));
    }
}

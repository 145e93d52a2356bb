/*
 * Drives the MySQL provider directly: connection tests with good and bad credentials, creating,
 * indexing, renaming, reading back and dropping a scratch table, refusing unsupported names and
 * types, and logging SQL in debug mode. Schema tests use connections from the shared provider and
 * drop what they create.
 */
using MySqlConnector;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.Exceptions;
using QuaraNo.Orm.MySql;
using Xunit;

namespace Backend.Tests;

[Collection("Database")]
public class ProviderTests
{
    private readonly Database _db;

    public ProviderTests(Database db)
    {
        _db = db;
    }

    [Fact]
    public void ConnectionIsTestedAndAWrongPasswordFails()
    {
        Assert.True(_db.Provider.TestConnection().OK);

        var wrong = new MySqlConnectionStringBuilder(_db.ConnectionString) { Password = "wrong" };
        // Provider with a wrong password; the failure comes back as a result from TestConnection
        // but as an exception from DbConnection.
        var provider = new MySqlProvider(new ProviderSettings { ConnectionString = wrong.ConnectionString });

        var result = provider.TestConnection();
        Assert.False(result.OK);
        Assert.IsType<CantConnectToDatabaseException>(result.Ex);
        Assert.Throws<CantConnectToDatabaseException>(() => provider.DbConnection);
        // The database name is still taken from the connection string without connecting.
        Assert.Equal(new MySqlConnectionStringBuilder(_db.ConnectionString).Database, provider.DatabaseName);
    }

    [Fact]
    public void TablesAreListedRenamedAndDropped()
    {
        var table = new MetaDataTable("orm_scratch");
        // The id column gets three flags set; label is a string of length 30.
        table.Add("id", typeof(int), true, true, true);
        table.Add("label", typeof(string), 30);
        table.Indexes.Add(new MetaDataIndex { Name = "ix_scratch_label", List = { table["label"] } });
        using var connection = _db.Provider.DbConnection;

        Assert.True(_db.Provider.CreateTableFromMetaData(connection, table, true).OK);
        Assert.True(_db.Provider.Add(connection, table, table.Indexes[0]).OK);
        Assert.Contains("orm_scratch", _db.Provider.GetTableNames(connection));

        Assert.True(_db.Provider.MetaDataFieldRename(connection, table, table["label"], "caption").OK);
        // A name containing a space is refused by an exception rather than a failed result.
        Assert.Throws<QuaraNo.Orm.OrmFieldNameNotAllowedException>(() => _db.Provider.MetaDataFieldRename(connection, table, table["id"], "bad name"));
        var read = _db.Provider.GetSchema(connection, table);
        // GetSchema reads the live table, so the rename is visible.
        Assert.Equal(new[] { "id", "caption" }, read.Select(f => f.Name));

        Assert.True(read.RefreshIndexes(connection).OK);
        // The index refreshed from the database now lists the renamed column.
        Assert.Equal(new[] { "caption" }, read.Indexes["ix_scratch_label"].List.Select(f => f.Name));
        // The assertion expects the refresh to fail for a table object built without fields.
        Assert.False(new MetaDataTable("orm_scratch").RefreshIndexes(connection).OK);

        // The second constructor argument makes the table one that DropTable refuses with
        // DroppingSystemTablesNotAllowedOrmException.
        Assert.Throws<DroppingSystemTablesNotAllowedOrmException>(() => _db.Provider.DropTable(connection, new MetaDataTable("orm_scratch", true)));
        Assert.True(_db.Provider.DropTable(connection, table).OK);
        Assert.DoesNotContain("orm_scratch", _db.Provider.GetTableNames(connection));
    }

    [Fact]
    public void NamesTheProviderRefusesAreNotCreated()
    {
        var table = new MetaDataTable("orm_refused");
        table.Add(new MetaDataField("x", typeof(int)));
        using var connection = _db.Provider.DbConnection;

        // The provider refuses the field name "x" and throws, and the table is not created.
        Assert.Throws<QuaraNo.Orm.OrmFieldNameNotAllowedException>(() => _db.Provider.CreateTableFromMetaData(connection, table, false));
        // A field of type Version has no column type mapping, so adding it throws.
        Assert.Throws<OrmDataTypeNotImplementedException>(() => _db.Provider.MetaDataAddField(connection, CustomerFields.Table, new MetaDataField("shape", typeof(Version))));
        Assert.DoesNotContain("orm_refused", _db.Provider.GetTableNames(connection));
    }

    [Fact]
    public void DebugSqlLogsEachCommandWithItsValues()
    {
        // A separate provider, so the logger and the DebugSql switch leave the shared one
        // untouched.
        var provider = _db.NewProvider();
        var log = new ListLogger();
        provider.Logger = log;
        provider.Settings.DebugSql = true;
        using var connection = provider.DbConnection;

        provider.GetCount(connection, QueryCommandTimeout.Default, new Query(CustomerFields.Table).AddCondition(CustomerFields.Name == "Debug 'quoted'"));

        var logged = Assert.Single(log.Messages);
        // Each parameter is logged as a MySQL SET statement with its value inlined, followed by
        // the value and its CLR type.
        Assert.StartsWith("set @par0:='Debug 'quoted''; # Debug 'quoted' (System.String)", logged);
        // The count wraps the select in a subquery.
        Assert.Contains("SELECT COUNT(*) FROM (SELECT", logged);
    }
}

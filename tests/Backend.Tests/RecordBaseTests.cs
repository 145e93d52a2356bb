/*
 * Tests the typed setters of RecordBase on a record over the customer table, without touching the
 * database.
 */
using QuaraNo.Orm;
using Xunit;

namespace Backend.Tests;

public class RecordBaseTests
{
    private class CustomerRecord : RecordBase
    {
        public CustomerRecord() : base(CustomerFields.Table) { }

        /// <summary>
        /// Exposes stored values by column name; lookup ignores case, as setting "Name" and reading
        /// "name" shows.
        /// </summary>
        public object this[string name] => Value(name).Value;
    }

    [Fact]
    public void SettersStoreConvertedValuesOrNull()
    {
        var record = new CustomerRecord();

        record.SetValue("Name", "Eve");
        Assert.Equal("Eve", record["name"]);
        Assert.Throws<FieldDoesNotExistException>(() => record.SetValue("unknown", 1));

        Assert.True(record.SetValueAsIntOrNull("score", "12"));
        Assert.Equal(12, record["score"]);
        // Zero counts as no value and stores null.
        Assert.True(record.SetValueAsIntOrNull("score", 0));
        Assert.Null(record["score"]);
        // Unparsable text returns false and leaves null.
        Assert.False(record.SetValueAsIntOrNull("score", "twelve"));
        Assert.Null(record["score"]);

        Assert.True(record.SetValueAsDecimalOrNull("score", "7"));
        Assert.Equal(7, record["score"]);
        // Empty text stores null.
        Assert.True(record.SetValueAsDecimalOrNull("score", ""));
        Assert.Null(record["score"]);

        Assert.True(record.SetValueAsDateTimeOrNull("created", "2024-05-01"));
        Assert.Equal(new DateTime(2024, 5, 1), record["created"]);
        // DateTime.MinValue counts as no date and stores null.
        Assert.True(record.SetValueAsDateTimeOrNull("created", "0001-01-01"));
        Assert.Null(record["created"]);
        Assert.False(record.SetValueAsDateTimeOrNull("created", "not a date"));
        Assert.Null(record["created"]);
    }
}

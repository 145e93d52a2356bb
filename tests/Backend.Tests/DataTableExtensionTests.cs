/*
 * Checks the DataTable and DataRow extensions on a three-column table that has one filled row and
 * one row of all DBNull.
 */
using System.Data;
using Xunit;

namespace Backend.Tests;

public class DataTableExtensionTests
{
    private static DataTable Table()
    {
        var table = new DataTable();
        table.Columns.Add("CustomerId", typeof(int));
        table.Columns.Add("Customer", typeof(string));
        table.Columns.Add("Amount", typeof(string));
        table.Rows.Add(4, "Ann", "12");
        table.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value);
        return table;
    }

    [Fact]
    public void ColumnsAreFoundExactlyOrByPrefix()
    {
        var table = Table();

        // Exact lookup ignores case.
        Assert.Equal(1, table.ColumnIndex("customer"));
        // "cust" matches both CustomerId and Customer, and the first matching column, index 0, is
        // returned.
        Assert.Equal(0, table.ColumnStartsWidth("cust"));
        // With several prefixes, "price" matches nothing, so "amo" finds column 2.
        Assert.Equal(2, table.ColumnStartsWidth(new[] { "price", "amo" }));
        Assert.Null(table.ColumnIndexOrNull("price", exact: true));
        Assert.Equal("Amount", table.FindColumn("AMOUNT").ColumnName);
        // When no prefix matches, the exception reports the first prefix of the list.
        Assert.Equal("price", Assert.Throws<DataTableExtension.ColumnNotFoundException>(() => table.ColumnStartsWidth(new[] { "price", "total" })).Column);
        Assert.Equal(new Dictionary<int, string> { [0] = "CustomerId", [1] = "Customer", [2] = "Amount" }, table.GetColumnNamesWithIndex());
    }

    [Fact]
    public void RowValuesConvertAndEmptyRowsAreDetected()
    {
        var table = Table();

        // The string "12" converts to int 12, and DBNull converts to null for a nullable target.
        Assert.Equal(12, table.Rows[0].As<int>("Amount"));
        Assert.Equal("4", table.Rows[0].As<string>(0));
        Assert.Null(table.Rows[1].As<int?>("CustomerId"));
        Assert.False(table.Rows[0].IsEmpty());
        Assert.True(table.Rows[1].IsEmpty());
        // The extension accepts a null row and counts it as empty.
        Assert.True(((DataRow)null).IsEmpty());
    }
}

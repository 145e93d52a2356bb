/*
 * Checks FetchListSingleField over plain, aggregated, converted, expression, coalesced, aliased
 * and function-mapped fields, then reads a hand-built select command row by row through
 * ProviderRecordHandler. The expected lists assume customers sorted by name with scores 5, null, 9
 * and 1 and cities Bonn, Bonn and two others.
 */
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

[Collection("Database")]
public class FieldTests
{
    private readonly Database _db;
    private readonly Shop _shop = new Shop();

    public FieldTests(Database db)
    {
        _db = db;
    }

    /// <summary>
    /// Value function applied after reading: null passes through, anything else is converted to int
    /// and doubled.
    /// </summary>
    private class Doubled : iMetaDataFieldValueFunction
    {
        public object Function(object value) => value == null ? null : (object)(Convert.ToInt32(value) * 2);
    }

    [Fact]
    public void SingleFieldListsOfPlainAggregatedConvertedAndExpressionFields()
    {
        using var helper = EntityHelper.Create();
        var order = new OrderByCollection().Add(CustomerFields.Name.Field, OrderByDirection.Asc);
        // Runs one field over all customers ordered by name, so result positions line up with Ann,
        // Bob, Cid, Dan.
        List<T> Values<T>(iMetaDataField field) => helper.FetchListSingleField<T>(field, new Query(CustomerFields.Table) { OrderBy = { order } });

        Assert.Equal(new[] { "Ann", "Bob" }, helper.FetchListSingleField<string>(CustomerFields.Name, CustomerFields.City == "Bonn", order));
        Assert.Equal(new[] { 9 }, helper.FetchListSingleField<int>(CustomerFields.Score.Aggregation(FieldAggregation.Max)));
        Assert.Equal(new[] { 1 }, helper.FetchListSingleField<int>(CustomerFields.Score.Aggregation(FieldAggregation.Min)));
        Assert.Equal(new[] { 5 }, helper.FetchListSingleField<int>(CustomerFields.Score.Aggregation(FieldAggregation.Sum, CustomerFields.City == "Bonn")));
        // COUNT of score skips Bob's null, giving 3 of 4.
        Assert.Equal(new[] { 3 }, helper.FetchListSingleField<int>(CustomerFields.Score.Aggregation(FieldAggregation.Count)));
        Assert.Equal(new[] { 3 }, helper.FetchListSingleField<int>(CustomerFields.City.Aggregation(FieldAggregation.DistinctCount)));
        Assert.Equal(new[] { DateTime.Now.Year }, helper.FetchListSingleField<int>(CustomerFields.Created.Aggregation(FieldAggregation.Year), CustomerFields.Name == "Ann"));
        // GROUP_CONCAT joins the Bonn names with commas into a single row.
        Assert.Equal("Ann,Bob", helper.FetchListSingleField<string>(CustomerFields.Name.Aggregation(FieldAggregation.GroupConcat), CustomerFields.City == "Bonn").Single());
        Assert.Equal(new[] { "Berlin", "Bonn", "Köln" }, helper.FetchListSingleField<string>(new MetaDataFieldWithAggregation { Field = CustomerFields.City.Field, Aggregation = FieldAggregation.Distinct }).OrderBy(c => c));

        // IsNull is true only at Bob's position.
        Assert.Equal(new[] { false, true, false, false }, Values<bool>(CustomerFields.Score.Conversion(FieldConversion.IsNull)));
        Assert.Equal(new[] { true, false, true, true }, Values<bool>(CustomerFields.Score.Conversion(FieldConversion.IsNotNull)));
        Assert.Equal(DateTime.Today, Values<DateTime>(CustomerFields.Created.Conversion(FieldConversion.Date)).First());
        Assert.Equal(new[] { 10, 0, 18, 2 }, Values<int>(new MetaDataExpression("doubled", "orm_customer.score * 2")));
        // Coalesce takes the score first and falls back to the city, so Bob shows "Bonn".
        Assert.Equal(new[] { "5", "Bonn", "9", "1" }, Values<string>(new MetaDataCoalesceField("shown", CustomerFields.Score, CustomerFields.City)));
        // A condition alias yields 1 where the condition holds and 0 elsewhere.
        Assert.Equal(new[] { 1, 1, 0, 0 }, Values<int>(new MetaDataFieldConditionAlias("in_bonn", CustomerFields.City == "Bonn")));
        // The function runs in code after the read, so Bob's null stays null while the others
        // double.
        Assert.Equal(new int?[] { 10, null, 18, 2 }, Values<int?>(new MetaDataFieldWithFunction("double_score", CustomerFields.Score.Field, new Doubled())));
        Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dan" }, Values<string>(new MetaDataFieldAlias("customer_name", CustomerFields.Name.Field)));
        // IfNull turns Bob's null into 0 before adding 1: 5+1, 0+1, 9+1, 1+1.
        Assert.Equal(new[] { 6, 1, 10, 2 }, Values<int>(new SqlExpression().IfNull(CustomerFields.Score.Field, 0).Add(1)));
    }

    [Fact]
    public void SelectCommandIsReadThroughARecordHandler()
    {
        var query = new Query(CustomerFields.Table).AddCondition(CustomerFields.City == "Bonn");
        query.AddField(new List<iMetaDataField> { CustomerFields.Name.Field, CustomerFields.Score.Field, CustomerFields.Status.Field });
        query.OrderBy.Add(CustomerFields.Name.Field, OrderByDirection.Asc);
        using var helper = EntityHelper.Create();
        helper.Transaction();
        var command = _db.Provider.CreateSelectCommand(query);
        command.Connection = helper.Connection;
        // The handler is built over the query's field list, so it can be indexed by position (0
        // name, 1 score, 2 status) or by field.
        var handler = new ProviderRecordHandler(query.Fields, _db.Provider);
        var rows = new List<string>();

        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                // SetRecord must run for each row before indexing; Current counts rows from 1, as
                // the expected strings show.
                handler.SetRecord(reader);
                rows.Add($"{handler.Current} {handler[0].Value} {handler[CustomerFields.Score.Field].Value ?? "-"} {handler[2].Value}");
            }
        }

        Assert.Equal(new[] { "1 Ann 5 Active", "2 Bob - Blocked" }, rows);
        // City is not in the field list, so looking it up gives null instead of a value.
        Assert.Null(handler[CustomerFields.City.Field]);
    }
}

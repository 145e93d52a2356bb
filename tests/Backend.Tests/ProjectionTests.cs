/*
 * Projects query rows into plain classes: explicit mappings, attribute-driven projectors that
 * merge joined rows into parents with child collections, row-by-row delegates, nested property
 * paths and grouped aggregates. Model classes bind properties through EntityField or custom
 * reference attributes, and EntityProjector marks the key (true) and child collections. Expected
 * values assume scores 5, null, 9, 1 and orders 10 and 20 for Ann, 5 for Cid and 7 for Dan.
 */
using System.Data;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.Statements;
using Xunit;

namespace Backend.Tests;

/// <summary>
/// Attribute binding a property to a customer field by enum value; the field is resolved through
/// EntityFieldFactory each time Field is read.
/// </summary>
public class CustomerFieldReference : EntityFieldReferenceAttribute
{
    private readonly CustomerField _field;

    public CustomerFieldReference(CustomerField field) => _field = field;

    public override iEntityField Field => EntityFieldFactory.GetField(_field);
}

public class CustomerSummary
{
    public string Name { get; set; }
    /// <summary>
    /// With two references on one property the lower Priority is tried first, so the score is used
    /// and the city fills in where the score is null.
    /// </summary>
    [CustomerFieldReference(CustomerField.Score, Priority = 1)]
    [CustomerFieldReference(CustomerField.City, Priority = 2)]
    public string Town { get; set; }
    public int? Score { get; set; }
    public int Orders { get; set; }
}

public class CustomerModel
{
    /// <summary>
    /// EntityProjector(true) on the id, together with RequiresUniqueKeyForActivation, lets joined
    /// rows sharing an id merge into one model.
    /// </summary>
    [EntityField(typeof(CustomerField), (int)CustomerField.Id)]
    [EntityProjector(true)]
    public int Id { get; set; }

    [EntityField(typeof(CustomerField), (int)CustomerField.Name)]
    public string Name { get; set; }

    /// <summary>
    /// Child collections filled from joined order rows; the list and the array receive the same
    /// orders.
    /// </summary>
    [EntityProjector]
    public List<OrderModel> Orders { get; set; }

    [EntityProjector]
    public OrderModel[] OrderArray { get; set; }

    /// <summary>
    /// A plain array of one order column collects that value from each joined row.
    /// </summary>
    [EntityField(typeof(OrderField), (int)OrderField.Amount)]
    public int[] Amounts { get; set; }

    [EntityField(typeof(CustomerField), (int)CustomerField.Token)]
    public List<Guid> Tokens { get; set; }
}

public class CustomerCard
{
    public Place Home { get; set; }
    public List<Place> Places { get; set; }
    public byte[] Raw { get; set; }
}

public class Place
{
    public string Town { get; set; }
}

public class OrderModel
{
    [EntityField(typeof(OrderField), (int)OrderField.Id)]
    [EntityProjector(true)]
    public int Id { get; set; }

    [EntityField(typeof(OrderField), (int)OrderField.Amount)]
    public int Amount { get; set; }
}

[Collection("Database")]
public class ProjectionTests
{
    private readonly Shop _shop = new Shop();

    /// <summary>
    /// The fixture parameter is accepted but not stored.
    /// </summary>
    public ProjectionTests(Database db)
    {
    }

    private static Query CustomersWithOrders(JoinType type)
        => new Query(CustomerFields.Table).AddJoin(new Join(type, OrderFields.Table, OrderFields.CustomerId == CustomerFields.Id));

    [Fact]
    public void FetchProjectionFillsAPlainClass()
    {
        using var helper = EntityHelper.Create();
        var mapping = new EntityProjectorMapping<CustomerSummary>()
            .Add(m => m.Name, CustomerFields.Name)
            .Add("Town", CustomerFields.City)
            .Add(m => m.Score, CustomerFields.Score.Field);

        var bonn = helper.FetchProjection(mapping, CustomerFields.City == "Bonn").OrderBy(s => s.Name).ToList();

        Assert.Equal(new[] { "Ann", "Bob" }, bonn.Select(s => s.Name));
        Assert.Equal(new[] { "Bonn", "Bonn" }, bonn.Select(s => s.Town));
        Assert.Equal(new int?[] { 5, null }, bonn.Select(s => s.Score));
        // Ascending by score puts Bob's null first; skipping it leaves Dan 1, Ann 5, Cid 9.
        Assert.Equal(new[] { "Dan", "Ann", "Cid" }, helper.FetchProjection(mapping, new OrderByCollection().Add(CustomerFields.Score.Field, OrderByDirection.Asc)).Skip(1).Select(s => s.Name));
        // A null condition is rejected with an Exception rather than fetching every row.
        Assert.Throws<Exception>(() => helper.FetchProjection(mapping, (ICondition)null));

        var scored = new EntityProjectorMapping<CustomerSummary>()
            .Add(m => m.Name, CustomerFields.Name)
            .Add(m => m.Score, new SqlExpression().IfNull(CustomerFields.Score.Field, 0).Add(100));
        var query = new Query(CustomerFields.Table).AddCondition(CustomerFields.City == "Bonn");
        Assert.Equal(new int?[] { 105, 100 }, helper.FetchProjection(scored, query).OrderBy(s => s.Name).Select(s => s.Score));
    }

    [Fact]
    public void FetchWithDelegateSeesEveryRowAndBuildsOneModelPerKey()
    {
        using var helper = EntityHelper.Create();
        var mapping = new EntityProjectorMapping<CustomerSummary>().Add(m => m.Name, CustomerFields.Name);
        var models = new Dictionary<int, CustomerSummary>();
        var rows = new List<int>();

        // The delegate receives a zero-based row number and the row's values keyed by field.
        helper.FetchWithDelegate(CustomersWithOrders(JoinType.Inner), (number, values) =>
        {
            rows.Add(number);
            // Creates the model on the first row for a customer id and reuses it afterwards; Ann's
            // count of 1 despite two joined rows shows the callback runs only at creation.
            models.GetOrCreateModel(CustomerFields.Id.Field, values, mapping, (model, row) => { model.Orders++; return model; });
        });

        Assert.Equal(new[] { 0, 1, 2, 3 }, rows);
        Assert.Equal(new[] { _shop.Ann.Id, _shop.Cid.Id, _shop.Dan.Id }, models.Keys.OrderBy(k => k));
        Assert.Equal("Ann", models[_shop.Ann.Id].Name);
        Assert.Equal(1, models[_shop.Ann.Id].Orders);
    }

    [Fact]
    public void ProjectorMergesJoinedRowsIntoParentsWithChildLists()
    {
        using var helper = EntityHelper.Create();
        var projector = EntityProjector<CustomerModel>.CreateFromModel();
        projector.RequiresUniqueKeyForActivation = true;
        // The left join keeps Bob, who has no orders, so he still becomes a model.
        var query = CustomersWithOrders(JoinType.Left);
        query.OrderBy.Add(OrderFields.Amount.Field, OrderByDirection.Asc);

        // Merge folds the joined rows into one model per customer id, with children in ascending
        // amount order.
        var customers = projector.Merge(helper, query).ToDictionary(c => c.Name);

        Assert.Equal(4, customers.Count);
        Assert.Equal(_shop.Ann.Id, customers["Ann"].Id);
        Assert.Equal(new[] { 10, 20 }, customers["Ann"].Orders.Select(o => o.Amount));
        Assert.Equal(new[] { 5 }, customers["Cid"].Orders.Select(o => o.Amount));
        // With no joined order rows the child list stays null rather than empty.
        Assert.Null(customers["Bob"].Orders);
        Assert.Equal(new[] { 10, 20 }, customers["Ann"].OrderArray.Select(o => o.Amount));
        Assert.Equal(new[] { 10, 20 }, customers["Ann"].Amounts);
        // Tokens collects the token column; Bob's single row gives a single entry.
        Assert.Equal(new[] { _shop.Bob.Token.Value }, customers["Bob"].Tokens);
    }

    [Fact]
    public void PropertyWithSeveralReferencesTakesTheFirstValueByPriority()
    {
        using var helper = EntityHelper.Create();
        // Adding only the Town property makes the projector use that property's reference
        // attributes.
        var projector = new EntityProjector<CustomerSummary>().Add(typeof(CustomerSummary).GetProperty(nameof(CustomerSummary.Town)));

        // Sorted as text: "1", "5" and "9" come from scores, "Bonn" from Bob's city fallback.
        Assert.Equal(new[] { "1", "5", "9", "Bonn" }, projector.Merge(helper, new Query(CustomerFields.Table)).Select(s => s.Town).OrderBy(t => t));
    }

    [Fact]
    public void MappingFillsNestedPathsAndArraysFromReadersAndDictionaries()
    {
        // A nested path creates Home before setting Town; a byte array property takes the value as
        // is.
        var mapping = new EntityProjectorMapping<CustomerCard>()
            .Add(m => m.Home.Town, CustomerFields.City)
            .Add(m => m.Raw, CustomerFields.Name);
        var table = new DataTable();
        table.Columns.Add("city");
        table.Rows.Add("Bonn");
        using var reader = table.CreateDataReader();
        reader.Read();

        // The dictionary maps reader column names to fields, which is how the mapping finds the
        // city column.
        Assert.Equal("Bonn", mapping.FromDataReader(reader, new Dictionary<string, iMetaDataField> { ["city"] = CustomerFields.City.Field }).Home.Town);
        Assert.Equal(new byte[] { 1, 2 }, mapping.FromDictionary<CustomerCard>(new Dictionary<iMetaDataField, object> { [CustomerFields.Name.Field] = new byte[] { 1, 2 } }).Raw);
        // GetPropertyList walks the lambda through the First() call, listing Places and then Town.
        Assert.Equal(new[] { "Places", "Town" }, mapping.GetPropertyList(m => m.Places.First().Town).Select(p => p.Name));
    }

    [Fact]
    public void GroupingSelectsGroupsWithTheirAggregates()
    {
        using var helper = EntityHelper.Create();
        var projector = new EntityProjector<CustomerSummary>()
            .Add(m => m.Town, CustomerFields.City.Field)
            .Add(m => m.Orders, CustomerFields.Id.Aggregation(FieldAggregation.Count));

        // AddGroupingAndFields groups by the projector's plain fields and selects its aggregates:
        // one row per city with its customer count.
        var perCity = projector.Merge(helper, new Query(CustomerFields.Table).AddGroupingAndFields(projector)).ToDictionary(s => s.Town, s => s.Orders);
        Assert.Equal(new Dictionary<string, int> { ["Bonn"] = 2, ["Köln"] = 1, ["Berlin"] = 1 }, perCity);

        var towns = new Query(CustomerFields.Table).AddGroupingAndFieldsNoAggregation(projector);
        // Without aggregates only the city field remains.
        Assert.Equal(1, towns.Fields.Count);
        Assert.Equal(new[] { "Berlin", "Bonn", "Köln" }, helper.FetchListSingleField<string>(CustomerFields.City, towns).OrderBy(t => t));

        var totals = CustomersWithOrders(JoinType.Inner).AddGroup(CustomerFields.Table);
        totals.AddField(new List<iMetaDataField> { CustomerFields.Name.Field, OrderFields.Amount.Aggregation(FieldAggregation.Sum) });
        // A second AddGroup of the same table adds nothing, as the following count check shows.
        totals.AddGroup(CustomerFields.Table);
        Assert.Equal(CustomerFields.Table.Count, totals.GroupBy.Count);
        var sums = new Dictionary<string, int>();
        // Fields[1] is the sum column after the name, read by position because it has no entity
        // field.
        helper.FetchWithDelegate(totals, (number, values) => sums.Add((string)values[CustomerFields.Name.Field], Convert.ToInt32(values[totals.Fields[1]])));
        Assert.Equal(new Dictionary<string, int> { ["Ann"] = 30, ["Cid"] = 5, ["Dan"] = 7 }, sums);
    }
}

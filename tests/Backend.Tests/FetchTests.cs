/*
 * Exercises the entity helper's read side against the shared "Database" collection fixture:
 * single-entity fetches by condition, ordering and joined query, collection fetches with filters
 * and paging, count and sum aggregates, and every condition operator and composition. Each test
 * opens its own helper in a using block, builds conditions from the generated field objects and
 * asserts exact names or amounts. The expected values assume four customers with scores 5, null, 9
 * and 1, and orders of 10 and 20 for Ann, 5 for Cid and 7 for Dan.
 */
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

[Collection("Database")]
public class FetchTests
{
    private readonly Database _db;
    private readonly Shop _shop = new Shop();

    public FetchTests(Database db)
    {
        _db = db;
    }

    /// <summary>
    /// Wraps one field in a new ordering collection, ascending unless a direction is given, so a
    /// test can pass ordering inline.
    /// </summary>
    private static OrderByCollection By(EntityField field, OrderByDirection direction = OrderByDirection.Asc)
        => new OrderByCollection().Add(field.Field, direction);

    /// <summary>
    /// Inner-joins orders to their customer on the customer id, so conditions and orderings may use
    /// columns of either table; each call returns a fresh query the caller can extend.
    /// </summary>
    private static Query OrdersWithCustomers()
        => new Query(OrderFields.Table).AddJoin(new Join(JoinType.Inner, CustomerFields.Table, OrderFields.CustomerId == CustomerFields.Id));

    [Fact]
    public void FetchEntityByConditionOrderAndJoinedQuery()
    {
        using var helper = EntityHelper.Create();

        var cid = helper.FetchEntity<Customer>(CustomerFields.Name == "Cid");
        Assert.Equal(_shop.Cid.Id, cid.Id);
        Assert.False(cid.IsNew);
        Assert.False(cid.IsDirty);
        // A condition that matches no row yields null rather than throwing.
        Assert.Null(helper.FetchEntity<Customer>(CustomerFields.Name == "Nobody"));

        // Both Bonn customers match; descending by name puts Bob first, and only the first row
        // becomes the entity.
        Assert.Equal("Bob", helper.FetchEntity<Customer>(CustomerFields.City == "Bonn", By(CustomerFields.Name, OrderByDirection.Desc)).Name);

        var query = OrdersWithCustomers().AddCondition(CustomerFields.Name == "Ann");
        query.OrderBy.Add(OrderFields.Amount.Field, OrderByDirection.Desc);
        // Ann's orders are 10 and 20; descending by amount makes 20 the first row.
        Assert.Equal(20, helper.FetchEntity<Order>(query).Amount);
        // The same joined query can build an entity of either referenced table from its first row.
        Assert.Equal("Ann", helper.FetchEntity<Customer>(query).Name);
        // Node's table is neither the query's base table nor joined, so the helper refuses to
        // build that entity.
        Assert.Throws<EntityHelper.EntityTableNotReferencedException>(() => helper.FetchEntity<Node>(query));
    }

    [Fact]
    public void FetchEntityWithDistinctSelectsDistinctRows()
    {
        using var helper = EntityHelper.Create();
        var query = new Query(CustomerFields.Table)
            .AddJoin(new Join(JoinType.Inner, OrderFields.Table, OrderFields.CustomerId == CustomerFields.Id))
            .AddCondition(OrderFields.Amount > 8);
        // The flag lives on the provider shared by the whole collection, so the finally block
        // resets it to null and other tests keep the default.
        _db.Provider.Settings.FetchEntityWithDistict = true;
        try
        {
            // Amount above 8 keeps both of Ann's orders, giving two joined rows for one customer;
            // the distinct fetch still returns her.
            var ann = helper.FetchEntity<Customer>(query);

            Assert.Equal(_shop.Ann.Id, ann.Id);
            Assert.False(ann.IsNew);
            // With distinct on, the passed query ends up listing every column of both tables, so
            // the fetch changes the caller's query object.
            Assert.Equal(CustomerFields.Table.Count + OrderFields.Table.Count, query.Fields.Count);
        }
        finally
        {
            _db.Provider.Settings.FetchEntityWithDistict = null;
        }
    }

    [Fact]
    public void FetchCollectionsAllFilteredOrderedQueriedAndPaged()
    {
        using var helper = EntityHelper.Create();

        Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dan" }, Shop.Names(helper.FetchCollection<Customer>()));
        Assert.Equal(new[] { "Ann", "Bob" }, Shop.Names(helper.FetchCollection<Customer>(CustomerFields.City == "Bonn")));
        // Descending by score gives 9, 5, 1 and then Bob's null last, since MySQL sorts NULL
        // lowest.
        Assert.Equal(new[] { "Cid", "Ann", "Dan", "Bob" }, helper.FetchCollection<Customer>(By(CustomerFields.Score, OrderByDirection.Desc)).Select(c => c.Name));
        Assert.Equal(new[] { "Bob", "Ann" }, helper.FetchCollection<Customer>(CustomerFields.City == "Bonn", By(CustomerFields.Name, OrderByDirection.Desc)).Select(c => c.Name));

        var query = OrdersWithCustomers().AddCondition(CustomerFields.City == "Bonn");
        // The join keeps only orders of Bonn customers; Bob has none, so just Ann's 10 and 20 come
        // back, sorted in memory because the query sets no order.
        Assert.Equal(new[] { 10, 20 }, helper.FetchCollection<Order>(query).Select(o => o.Amount).OrderBy(a => a));

        var page = new Query(CustomerFields.Table);
        page.OrderBy.Add(By(CustomerFields.Name));
        // StartRow skips rows and MaxRows caps them: over Ann, Bob, Cid, Dan, skipping 1 and
        // taking 2 gives Bob and Cid.
        page.Limit.StartRow = 1;
        page.Limit.MaxRows = 2;
        Assert.Equal(new[] { "Bob", "Cid" }, helper.FetchCollection<Customer>(page).Select(c => c.Name));
        // A MaxRows of 0 removes the cap while the offset stays, so every row after the first is
        // returned.
        page.Limit.MaxRows = 0;
        Assert.Equal(new[] { "Bob", "Cid", "Dan" }, helper.FetchCollection<Customer>(page).Select(c => c.Name));
    }

    [Fact]
    public void CountAndSum()
    {
        using var helper = EntityHelper.Create();

        Assert.Equal(4, helper.Count<Customer>());
        Assert.Equal(2, helper.Count<Customer>(CustomerFields.City == "Bonn"));
        // The joined count counts rows, not customers: only Ann has orders of at least 10, and her
        // two orders give 2.
        Assert.Equal(2, helper.Count<Customer>(OrderFields.Amount >= 10, new Join(JoinType.Inner, OrderFields.Table, OrderFields.CustomerId == CustomerFields.Id)));
        var grouped = new Query(OrderFields.Table).AddGroup(OrderFields.CustomerId.Field);
        // Grouping by customer id leaves one row per customer with orders, and Count counts those
        // groups: 3.
        Assert.Equal(3, helper.Count(grouped));

        // A null condition sums every order: 10 + 20 + 5 + 7 = 42.
        Assert.Equal(42, helper.Sum<Order>(OrderFields.Amount, null));
        Assert.Equal(30, helper.Sum<Order>(OrderFields.Amount, OrderFields.CustomerId == _shop.Ann.Id));
        // With no matching order rows the SQL SUM is NULL, returned as null rather than 0.
        Assert.Null(helper.Sum<Order>(OrderFields.Amount, OrderFields.CustomerId == _shop.Bob.Id));
    }

    [Fact]
    public void OperatorsAndCompositionsPickTheRightRows()
    {
        using var helper = EntityHelper.Create();
        // Local helper so each assertion states only a condition and the expected names.
        List<string> Names(ICondition condition) => Shop.Names(helper.FetchCollection<Customer>(condition));

        Assert.Equal(new[] { "Ann", "Cid" }, Names(CustomerFields.Score > 4));
        Assert.Equal(new[] { "Ann", "Cid" }, Names(CustomerFields.Score >= 5));
        // Bob's null score fails every comparison, so he appears in neither the < 5 nor the <= 5
        // result.
        Assert.Equal(new[] { "Dan" }, Names(CustomerFields.Score < 5));
        Assert.Equal(new[] { "Ann", "Dan" }, Names(CustomerFields.Score <= 5));
        Assert.Equal(new[] { "Ann", "Cid", "Dan" }, Names(CustomerFields.Name != "Bob"));
        // The % operator builds a LIKE condition with the pattern as given.
        Assert.Equal(new[] { "Bob" }, Names(CustomerFields.Name % "B%"));
        // Comparing with null becomes an IS NULL test, which plain = NULL would never match.
        Assert.Equal(new[] { "Bob" }, Names(CustomerFields.Score == null));
        Assert.Equal(new[] { "Ann", "Cid", "Dan" }, Names(CustomerFields.Score != null));
        // A FieldValue holding the field itself is expected to select the same rows as == null and
        // != null.
        Assert.Equal(new[] { "Bob" }, Names(CustomerFields.Score == new FieldValue(CustomerFields.Score.Field)));
        Assert.Equal(new[] { "Ann", "Cid", "Dan" }, Names(CustomerFields.Score != new FieldValue(CustomerFields.Score.Field)));
        Assert.Equal(new[] { "Bob" }, Names(CustomerFields.Status == CustomerStatus.Blocked));
        // A list or array on the right turns == into IN and != into NOT IN.
        Assert.Equal(new[] { "Ann", "Dan" }, Names(CustomerFields.Name == new List<string> { "Ann", "Dan" }));
        Assert.Equal(new[] { "Bob", "Cid" }, Names(CustomerFields.Name != new[] { "Ann", "Dan" }));
        // ConditionType.In with a string uses the text as the value list, matching scores 5 and 1.
        Assert.Equal(new[] { "Ann", "Dan" }, Names(new Condition(CustomerFields.Score.Field, ConditionType.In, "5, 1")));
        Assert.Equal(new[] { "Ann" }, Names(CustomerFields.City == "Bonn" & CustomerFields.Score > 4));
        // The OR keeps both Bonn customers and adds Cid through his score of 9.
        Assert.Equal(new[] { "Ann", "Bob", "Cid" }, Names(CustomerFields.City == "Bonn" | CustomerFields.Score > 8));
        Assert.Equal(new[] { "Ann", "Dan" }, Names((CustomerFields.City == "Bonn" & CustomerFields.Score > 4) | CustomerFields.Name == "Dan"));
        // Wrapping the OR in a ConditionCollection makes it one operand of the &; the expected
        // result is Dan alone.
        Assert.Equal(new[] { "Dan" }, Names(new ConditionCollection(CustomerFields.City == "Bonn" | CustomerFields.City == "Köln") & CustomerFields.Score < 5 | CustomerFields.Name == "Dan"));
        // Comparing a field with itself holds for every non-null city, so only the Bonn filter
        // narrows the result.
        Assert.Equal(new[] { "Ann", "Bob" }, Names(CustomerFields.City == CustomerFields.City & CustomerFields.City == "Bonn"));
    }

    [Fact]
    public void ConditionValuesExpressionsFormatsAndFullTextMatches()
    {
        using var helper = EntityHelper.Create();
        List<string> Names(ICondition condition) => Shop.Names(helper.FetchCollection<Customer>(condition));

        // ConditionValueExpression puts raw SQL on the value side: score > 3 + 3 leaves only Cid's
        // 9.
        Assert.Equal(new[] { "Cid" }, Names(new Condition(CustomerFields.Score.Field, ConditionType.Greater, new ConditionValueExpression("3 + 3"))));
        // Both formats wrap their side in LOWER, so lowercase "ann" finds Ann.
        Assert.Equal(new[] { "Ann" }, Names(new Condition(CustomerFields.Name.Field, ConditionType.Equal, "ann") { FieldFormat = "LOWER({0})", ValueFormat = "LOWER({0})" }));
        // Raw SQL on the field side: doubled scores are 10, 18 and 2 (Bob's stays null), and only
        // 18 exceeds 15.
        Assert.Equal(new[] { "Cid" }, Names(new ConditionExpression("orm_customer.score * 2", ConditionType.Greater, 15)));
        // The tomorrow active value is expected to be later than every Created stamp, so all four
        // rows pass.
        Assert.Equal(4, Names(new Condition(CustomerFields.Created.Field, ConditionType.Smaller, new ConditionActiveValue(eActiveValueType.DateTomorrow))).Count);
        // Comparing score with itself through a field reference drops only the null score.
        Assert.Equal(new[] { "Ann", "Cid", "Dan" }, Names(new Condition(CustomerFields.Score.Field, ConditionType.GreaterOrEqual, new ConditionValueFieldReference(CustomerFields.Score.Field))));

        // FieldFormat alone wraps only the column, so REVERSE(city) is compared with the already
        // reversed text.
        var formatted = new Query(CustomerFields.Table).AddCondition(new Condition(CustomerFields.City.Field, ConditionType.Equal, "nnoB") { FieldFormat = "REVERSE({0})" });
        Assert.Equal(new[] { "Ann", "Bob" }, Shop.Names(helper.FetchCollection<Customer>(formatted)));
        var either = new Query(CustomerFields.Table).AddCondition(CustomerFields.Name == "Dan" | new ConditionExpression("orm_customer.score * 2", ConditionType.Greater, 15));
        Assert.Equal(new[] { "Cid", "Dan" }, Shop.Names(helper.FetchCollection<Customer>(either)));

        // Full-text match on the order note index in boolean mode; the matching orders are the
        // ones with amounts 5 and 10.
        var match = new ConditionMatch(WhereCondition.And, OrderFields.Table.Indexes["ix_order_note"], "red") { ModeDescription = "IN BOOLEAN MODE" };
        Assert.Equal(new[] { 5, 10 }, helper.FetchCollection<Order>(match).Select(o => o.Amount).OrderBy(a => a));
    }
}

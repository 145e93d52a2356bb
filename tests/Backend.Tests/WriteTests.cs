/*
 * Exercises the ORM write paths against the shared database fixture: deletes by entity, condition,
 * query, list and table, direct updates with plain values and SQL expressions, caches that rerun
 * only after tracked changes, and list sync. Every test opens its own EntityHelper. The assertions
 * rely on the Shop customers Ann, Bob, Cid and Dan, some of them in Bonn, and on their orders.
 */
using QuaraNo.Cms.Entities;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

[Collection("Database")]
public class WriteTests
{
    /// <summary>
    /// Used for raw SQL that bypasses the helper, so the cache test can check it still notices
    /// outside changes.
    /// </summary>
    private readonly Database _db;
    private readonly Shop _shop = new Shop();

    public WriteTests(Database db)
    {
        _db = db;
    }

    /// <summary>
    /// Reads the score back from the database by id rather than from the in-memory entity, so
    /// updates done by condition are visible.
    /// </summary>
    private static int? Score(EntityHelper helper, Customer customer) => helper.FetchEntity<Customer>(CustomerFields.Id == customer.Id).Score;

    [Fact]
    public void DeleteEntitiesByEntityConditionQueryListAndAll()
    {
        using var helper = EntityHelper.Create();

        Assert.True(helper.Delete(_shop.Dan));
        // An entity that was never saved matches no row, so Delete reports false.
        Assert.False(helper.Delete(new Customer { Name = "Never Saved" }));
        // Condition and query overloads return the number of rows removed: one order of amount 5,
        // then Ann's two orders.
        Assert.Equal(1, helper.DeleteEntities<Order>(OrderFields.Amount == 5));
        Assert.Equal(2, helper.DeleteEntities<Order>(new Query(OrderFields.Table).AddCondition(OrderFields.CustomerId == _shop.Ann.Id)));
        Assert.True(helper.Delete(new[] { _shop.Bob }));
        Assert.False(helper.Delete(Array.Empty<Customer>()));
        Assert.Equal(new[] { "Ann", "Cid" }, Shop.Names(helper.FetchCollection<Customer>()));

        // With no condition every remaining customer goes; Ann and Cid make 2.
        Assert.Equal(2, helper.DeleteEntities<Customer>());
        Assert.Equal(0, helper.Count<Customer>());
    }

    [Fact]
    public void DeleteRefusesJoinsAndUpdateNeedsValues()
    {
        using var helper = EntityHelper.Create();
        var joined = new Query(CustomerFields.Table).AddJoin(new Join(JoinType.Inner, OrderFields.Table, OrderFields.CustomerId == CustomerFields.Id));

        Assert.Throws<DeleteDoesNotSupportJoinExpression>(() => helper.DeleteEntities<Customer>(joined));
        // An empty Customer sets no field, so no row changes and the count stays 4.
        Assert.Equal(0, helper.UpdateDirect<Customer>(new Customer(), CustomerFields.City == "Bonn"));
        Assert.Equal(4, helper.Count<Customer>());

        var duplicate = new Customer { Name = "Ann" };
        // Renaming Bob to the existing name Ann fails in the database, and the ProviderException
        // carries the SQL text.
        Assert.NotNull(Assert.Throws<ProviderException>(() => helper.UpdateDirect<Customer>(duplicate, CustomerFields.Name == "Bob")).Sql);
    }

    [Fact]
    public void UpdateDirectByConditionAndQueryWithExpressions()
    {
        using var helper = EntityHelper.Create();

        // Two Bonn customers get score 0, while Cid, outside Bonn, keeps 9.
        Assert.Equal(2, helper.UpdateDirect<Customer>(new Customer { Score = 0 }, CustomerFields.City == "Bonn"));
        Assert.Equal(0, Score(helper, _shop.Bob));
        Assert.Equal(9, Score(helper, _shop.Cid));

        var increment = new Customer();
        // The expression is evaluated per row by the database, so Bob goes from 0 to 1 and Cid
        // from 9 to 10.
        increment.SetValue(CustomerFields.Score.Field, new SqlExpression().IfNull(CustomerFields.Score.Field, 0).Add(1));
        // The | operator ORs the two conditions, which match Cid (9 > 3) and Bob.
        var query = new Query(CustomerFields.Table).AddCondition(CustomerFields.Score > 3 | CustomerFields.Name == "Bob");
        Assert.Equal(2, helper.UpdateDirect<Customer>(increment, query));
        Assert.Equal(1, Score(helper, _shop.Bob));
        Assert.Equal(10, Score(helper, _shop.Cid));

        var tenfold = new Customer();
        tenfold.SetValue(CustomerFields.Score.Field, new FieldValueExpression("orm_customer.score * 10"));
        var values = tenfold.GetFieldValueCollection(true);
        // Dan ends at 10 from the column times 10, so his stored score before this step is 1.
        Assert.Equal(1, helper.UpdateDirect(CustomerFields.Table, values, CustomerFields.Name == "Dan"));
        Assert.Equal(10, Score(helper, _shop.Dan));
    }

    [Fact]
    public void CollectionCacheReloadsAfterChangesOnly()
    {
        using var helper = EntityHelper.Create();
        var cache = new EntityCollectionCache<Customer>();
        int reloads = 0;
        // Counts every reload of the collection.
        cache.OnUpdate += () => reloads++;

        var first = cache.GetObject();
        Assert.Equal(4, first.Count);
        Assert.Same(first, cache.Collection);
        Assert.Equal(1, reloads);

        var eve = new Customer { Name = "Eve" };
        helper.Save(eve);
        Assert.Equal(5, cache.Collection.Count);
        helper.Delete(eve);
        Assert.Equal(4, cache.Collection.Count);
        // One reload for the first read, then one each after Save and Delete, gives 3.
        Assert.Equal(3, reloads);

        // After the pause, a row deleted with raw SQL, which the helper never sees, still leads to
        // a fresh load on the next read.
        Thread.Sleep(1100);
        _db.Sql("DELETE FROM orm_customer WHERE name = 'Dan'");
        Assert.Equal(3, cache.Collection.Count);
        Assert.Equal(4, reloads);
    }

    [Fact]
    public void ResultCachesRerunWhenADependencyOrTheHashChanges()
    {
        using var helper = EntityHelper.Create();
        int calls = 0;
        // Counts its runs and opens its own helper, so the assertions can tell a cached result
        // from a fresh call.
        List<string> Names()
        {
            calls++;
            using var h = EntityHelper.Create();
            return h.FetchListSingleField<string>(CustomerFields.Name);
        }
        var output = new CacheMethodOutput<List<string>> { Dependencies = new List<iEntityField> { CustomerFields.Name }, MethodCall = Names };

        Assert.Equal(4, output.GetObject().Count);
        // The second read is served from cache, so calls stays 1.
        Assert.Equal(4, output.GetObject().Count);
        Assert.Equal(1, calls);
        // Saving a customer changes the Name dependency, so the next read reruns Names.
        helper.Save(new Customer { Name = "Fay" });
        Assert.Equal(5, output.GetObject().Count);
        Assert.Equal(2, calls);

        string version = "1";
        // Nothing here touches the Amount dependency, so only a change in the HashUpdate value
        // forces a rerun.
        var result = new CacheResult<List<string>> { HashUpdate = () => version, MethodCall = Names, Dependencies = new List<iEntityField> { OrderFields.Amount } };
        result.GetObject();
        result.GetObject();
        Assert.Equal(3, calls);
        version = "2";
        result.GetObject();
        Assert.Equal(4, calls);
    }

    [Fact]
    public void SyncEntityListCreatesUpdatesAndDeletes()
    {
        using var helper = EntityHelper.Create();
        var models = new[] { ("Ann", 50), ("Eve", 3) };
        // Selects the Bonn customers and matches models by name; the first callback fills new
        // entities, the second copies the score, and the null delete callback lets Bob, who
        // matches no model, be removed. The call returns true only if something changed, so the
        // repeat run returns false.
        bool Sync() => helper.SyncEntityList<Customer, (string Name, int Score)>(
            CustomerFields.City == "Bonn",
            (model, existing) => existing.FirstOrDefault(c => c.Name == model.Name),
            (model, customer) => { customer.Name = model.Name; customer.City = "Bonn"; },
            (model, customer) => customer.Score = model.Score,
            null,
            models);

        Assert.True(Sync());
        var bonn = helper.FetchCollection<Customer>(CustomerFields.City == "Bonn").OrderBy(c => c.Name).ToList();
        Assert.Equal(new[] { "Ann", "Eve" }, bonn.Select(c => c.Name));
        Assert.Equal(new int?[] { 50, 3 }, bonn.Select(c => c.Score));
        Assert.Equal(_shop.Ann.Id, bonn[0].Id);
        Assert.False(Sync());

        var kept = new List<string>();
        // With no models every loaded customer is unmatched and goes to the callback; its false
        // return leaves the call reporting no change.
        Assert.False(helper.SyncEntityList<Customer, string>(helper.FetchCollection<Customer>(CustomerFields.City == "Bonn"), (m, e) => null, null, null, c => { kept.Add(c.Name); return false; }, Array.Empty<string>()));
        Assert.Equal(new[] { "Ann", "Eve" }, kept.OrderBy(n => n));
    }
}

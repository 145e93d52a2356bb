/*
 * Checks saving entities: an insert fills the key and defaults, an update writes only changed
 * fields, a failed insert leaves the entity new and dirty, and the EntityBase save extension skips
 * clean entities.
 */
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

[Collection("Database")]
public class SaveTests
{
    private readonly Database _db;

    public SaveTests(Database db)
    {
        _db = db;
    }

    [Fact]
    public void InsertFillsKeyAndDefaultsThenUpdateWritesOnlyChangedFields()
    {
        using var helper = EntityHelper.Create();
        var customer = new Customer { Name = "Save Ann", City = "Bonn", Status = CustomerStatus.Active };

        Assert.True(helper.Save(customer).OK);

        Assert.True(customer.Id > 0);
        Assert.False(customer.IsNew);
        Assert.False(customer.IsDirty);
        // Token and Created are filled by the insert without the test setting them.
        Assert.NotEqual(Guid.Empty, customer.Token);
        Assert.True(customer.Created > DateTime.Now.AddMinutes(-1));

        // Changes the name behind the entity's back; the following update must not overwrite it.
        _db.Sql($"UPDATE orm_customer SET name = 'Save Zed' WHERE id = {customer.Id}");
        customer.City = "Köln";
        var result = helper.Save(customer);

        Assert.True(result.OK);
        Assert.Equal(1, result.AffectedRows);
        // Only the changed City is written, so the outside name change survives.
        Assert.DoesNotContain("name", result.Sql);
        var stored = helper.FetchEntity<Customer>(CustomerFields.Id == customer.Id);
        Assert.Equal("Save Zed", stored.Name);
        Assert.Equal("Köln", stored.City);
        Assert.Equal(CustomerStatus.Active, stored.Status);
        Assert.Equal(customer.Token, stored.Token);
    }

    [Fact]
    public void FailedSaveKeepsTheEntityDirty()
    {
        using var helper = EntityHelper.Create();
        // The first save creates a row with the same name, so the second insert fails with a
        // duplicate error.
        helper.Save(new Customer { Name = "Save Twin" });
        var twin = new Customer { Name = "Save Twin" };

        var result = helper.Save(twin);

        Assert.False(result.OK);
        Assert.Contains("Duplicate", result.Error);
        Assert.StartsWith("INSERT INTO", result.Sql);
        Assert.True(twin.IsDirty);
        Assert.True(twin.IsNew);
        // The extension method throws when the save fails.
        Assert.Throws<Exception>(() => twin.Save(helper));
    }

    [Fact]
    public void EntityBaseSaveSavesOnlyDirtyEntities()
    {
        using var helper = EntityHelper.Create();
        var customer = new Customer { Name = "Save Extension" };
        int saved = 0;

        customer.Save(helper, () => saved++);
        // The second call finds the entity clean and skips saving, so the callback runs once.
        customer.Save(helper, () => saved++);

        Assert.Equal(1, saved);
        Assert.True(customer.Exists());
        Assert.Equal(1, helper.Count<Customer>(CustomerFields.Name == "Save Extension"));
    }
}

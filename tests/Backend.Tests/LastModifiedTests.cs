/*
 * Checks table change tracking: the helper's own save is not reported as an outside change, while
 * a direct SQL insert is reported, and only once.
 */
using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

[Collection("Database")]
public class LastModifiedTests
{
    private readonly Database _db;

    public LastModifiedTests(Database db)
    {
        _db = db;
    }

    [Fact]
    public void ChangesMadeElsewhereAreSeenOnce()
    {
        using var helper = EntityHelper.Create();
        helper.Save(new Customer { Name = "Modified Own" });
        Assert.False(helper.ValidateLastModifiedChanged(CustomerFields.Table));

        // Waits past one second so the outside insert gets a later modification time than the own
        // save.
        Thread.Sleep(1100);
        _db.Sql("INSERT INTO orm_customer (name) VALUES ('Modified Elsewhere')");

        var modified = helper.TableLastModified(CustomerFields.Table);
        Assert.True(modified > DateTime.Now.AddMinutes(-1));
        Assert.True(helper.ValidateLastModifiedChanged(new Customer()));
        // The previous call recorded the new time, so the same change is not reported again.
        Assert.False(helper.ValidateLastModifiedChanged(CustomerFields.Table));
        Assert.Equal(modified, helper.ValidateLastModified(CustomerFields.Table));
    }
}

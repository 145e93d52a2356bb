using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

[Collection("Database")]
public class TransactionTests
{
    public TransactionTests(Database db)
    {
    }

    private static int Stored(string name)
    {
        using var helper = EntityHelper.Create();
        return helper.Count<Customer>(CustomerFields.Name == name);
    }

    [Fact]
    public void CommitKeepsRollbackAndDisposeDiscard()
    {
        using (var helper = EntityHelper.Create())
        {
            var events = new List<string>();
            var transaction = helper.Transaction();
            helper.OnBeforeCommit += () => events.Add("before " + Stored("Tx Kept"));
            helper.OnCommitSuccesfull += () => events.Add("after " + Stored("Tx Kept"));
            helper.Save(new Customer { Name = "Tx Kept" });
            Assert.Throws<Exception>(() => helper.Transaction());
            transaction.Commit();
            Assert.Equal(new[] { "before 0", "after 1" }, events);

            transaction = helper.Transaction();
            helper.Save(new Customer { Name = "Tx Rolled" });
            helper.OnCommitSuccesfull += () => events.Add("never");
            transaction.Rollback();

            using (helper.Transaction())
            {
                helper.Save(new Customer { Name = "Tx Disposed" });
            }
            Assert.False(helper.InTransaction);
            Assert.Throws<Exception>(() => helper.Commit());
            Assert.Equal(2, events.Count);
        }

        Assert.Equal(1, Stored("Tx Kept"));
        Assert.Equal(0, Stored("Tx Rolled"));
        Assert.Equal(0, Stored("Tx Disposed"));
    }

    [Fact]
    public void DisposingTheHelperRollsBackItsOpenTransaction()
    {
        var helper = EntityHelper.Create();
        helper.Transaction();
        helper.Save(new Customer { Name = "Tx Abandoned" });

        helper.Dispose();

        Assert.Equal(0, Stored("Tx Abandoned"));
    }
}

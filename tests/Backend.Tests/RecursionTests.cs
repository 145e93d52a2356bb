/*
 * Rebuilds a small node tree before each test and checks recursive walks up to the root and down
 * to descendants, plus a self join through an alias table.
 */
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

[Collection("Database")]
public class RecursionTests
{
    private readonly Dictionary<string, Node> _nodes = new Dictionary<string, Node>();

    /// <summary>
    /// root &lt;- a &lt;- b, and root &lt;- c.
    /// </summary>
    public RecursionTests(Database db)
    {
        // The table is emptied first so ids and walks see only this tree.
        using var helper = EntityHelper.Create();
        helper.DeleteEntities<Node>();
        foreach (var (name, parent) in new[] { ("root", null), ("a", "root"), ("b", "a"), ("c", "root") })
        {
            // Parents come earlier in the list, so their ids exist when their children are saved.
            var node = new Node { Name = name, ParentId = parent == null ? null : _nodes[parent].Id };
            helper.Save(node);
            _nodes[name] = node;
        }
    }

    private int Id(string name) => _nodes[name].Id;

    [Fact]
    public void RecursiveListWalksUpAndDownTheTree()
    {
        using var helper = EntityHelper.Create();

        // The three-argument form walks up through parent ids starting at b: b, a, root.
        Assert.Equal(new[] { Id("b"), Id("a"), Id("root") }, helper.RecursiveList<int>(NodeFields.Id, NodeFields.ParentId, Id("b")));
        Assert.Equal(new[] { "b", "a", "root" }, helper.RecursiveList<string>(NodeFields.Name, NodeFields.Id, NodeFields.ParentId, Id("b")));
        // The five-argument form walks down from root to every descendant; the order is not fixed,
        // so both sides are sorted.
        Assert.Equal(new[] { Id("root"), Id("a"), Id("c"), Id("b") }.OrderBy(i => i), helper.RecursiveList<int>(NodeFields.Id, NodeFields.Id, NodeFields.ParentId, NodeFields.Id, Id("root")).OrderBy(i => i));
        // The condition prunes c from the walk.
        Assert.Equal(new[] { Id("root"), Id("a"), Id("b") }, helper.RecursiveList<int>(NodeFields.Id, NodeFields.Id, NodeFields.ParentId, NodeFields.Id, Id("root"), NodeFields.Name != "c").OrderBy(i => i));
        // An id that matches nothing gives an empty list.
        Assert.Empty(helper.RecursiveList<int>(NodeFields.Id, NodeFields.ParentId, -1));
    }

    [Fact]
    public void SelfJoinThroughAnAliasTable()
    {
        using var helper = EntityHelper.Create();
        // Alias returns the id field of an alias table named parent over the node table.
        var parentId = NodeFields.Id.Alias("parent");
        var parents = (MetaDataAliasTable)parentId.Parent;
        // Joins each node to its parent row; root has no parent, so the inner join drops it.
        var query = new Query(NodeFields.Table).AddJoin(new Join(JoinType.Inner, parents, NodeFields.ParentId == parentId));
        query.AddField(new List<iMetaDataField> { NodeFields.Name.Field, parents["name"] });
        var pairs = new List<string>();

        helper.FetchWithDelegate(query, (number, values) => pairs.Add($"{values[NodeFields.Name.Field]}<{values[parents["name"]]}"));

        Assert.Equal(new[] { "a<root", "b<a", "c<root" }, pairs.OrderBy(p => p));
        Assert.Same(NodeFields.Table, parents.Origin);
        // The condition names the original table's field, yet the assertion expects it to filter
        // the alias-only query.
        var aliasOnly = new Query(parents).AddCondition(NodeFields.Name == "a");
        Assert.Equal(new[] { Id("a") }, helper.FetchListSingleField<int>(parents["id"], aliasOnly));
    }
}

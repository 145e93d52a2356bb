/*
 * Checks the table metadata that the field classes describe: field names and order, the primary
 * key, types, the enum values, the indexes, and name lookup in metadata collections, which ignores
 * case.
 */
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

public class DescribeTableTests
{
    [Fact]
    public void FieldsClassDescribesTableFieldsAndIndexes()
    {
        var table = CustomerFields.Table;

        Assert.Equal("orm_customer", table.Name);
        // Fields appear in the order they are declared.
        Assert.Equal(new[] { "id", "name", "city", "status", "score", "created", "token" }, table.Select(f => f.Name));
        Assert.Same(table["name"], CustomerFields.Name.Field);
        Assert.Same(table.PrimaryKey, CustomerFields.Id.Field);
        Assert.True(CustomerFields.Name.Field.NotNull);
        Assert.Equal(50UL, CustomerFields.Name.MaxLength);
        Assert.False(CustomerFields.Score.Field.NotNull);
        Assert.Equal(typeof(int), CustomerFields.Score.FieldType);
        Assert.True(CustomerFields.Status.Field.IsEnum);
        Assert.Equal(new[] { "Active", "Blocked" }, CustomerFields.Status.Field.EnumContainer);
        // A field read through an alias table compares Equal to the original field without being
        // the same instance.
        Assert.True(new MetaDataAliasTable("c", table)["status"].Equal(CustomerFields.Status.Field));

        var unique = table.Indexes["ix_customer_name"];
        Assert.Equal(eMetaDataIndexType.Unique, unique.Type);
        Assert.Equal(new[] { CustomerFields.Name.Field }, unique.List);
        Assert.Equal(new[] { "city", "status" }, table.Indexes["ix_customer_city"].List.Select(f => f.Name));
        Assert.Equal(eMetaDataIndexType.Fulltext, OrderFields.Table.Indexes["ix_order_note"].Type);
    }

    [Fact]
    public void EnumReferencesResolveToTheFieldsOfTheDescribingClass()
    {
        Assert.Same(CustomerFields.City, EntityFieldFactory.GetField(CustomerField.City));
        Assert.Same(CustomerFields.Name, new EntityFieldAttribute(typeof(CustomerField), (int)CustomerField.Name).Field);
        // A type that is not a field enum is rejected with an exception.
        Assert.Throws<Exception>(() => new EntityFieldAttribute(typeof(int), 0));
    }

    [Fact]
    public void SchemaFromAttributesBuildsAFreshTable()
    {
        var service = new EntitySchemaService();

        var table = service.GetSchemaFromAttributes<OrderFields>();

        // Building the schema from attributes gives a new table instance, not the static one.
        Assert.NotSame(OrderFields.Table, table);
        Assert.Equal("orm_order", table.Name);
        Assert.Equal(new[] { "id", "customer_id", "amount", "note" }, table.Select(f => f.Name));
        Assert.True(table.PrimaryKey.Automatically);
        Assert.Equal("orm_order", service.GetTablenameFromAttribute<OrderFields>());
    }

    [Fact]
    public void MetaDataCollectionProviderFindsTablesByNameIgnoringCase()
    {
        var collection = new EntityMetaDataCollectionProvider();
        collection.Add(CustomerFields.Table).Add(OrderFields.Table);

        Assert.True(collection.Contains("ORM_CUSTOMER"));
        Assert.Same(OrderFields.Table, collection["Orm_Order"]);

        var replacement = new MetaDataTable("orm_order");
        // Adding a table with a name already present replaces it under that name. The earlier
        // entry at index 0 keeps its position.
        collection.Add(replacement);
        Assert.Same(replacement, collection["orm_order"]);
        Assert.Same(CustomerFields.Table, collection[0]);
        // An unknown name returns null instead of throwing.
        Assert.Null(collection["orm_unknown"]);
    }
}

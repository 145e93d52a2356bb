/*
 * Checks how entities and FieldValue track state and convert values. Loaded builds a customer from
 * data-source values, which count as existing and clean. The tests then cover dirty tracking, new
 * and existing flags, conversion to the field type, comparison and copying.
 */
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

public class EntityValueTests
{
    private static Customer Loaded()
    {
        var values = CustomerFields.Table.GetFieldValueCollection();
        values[CustomerFields.Id.Field].Value = 7;
        values[CustomerFields.Name.Field].Value = "Ann";
        values[CustomerFields.Score.Field].Value = 3;
        var customer = new Customer();
        // Values set through SetValueFromDataSource make the entity existing and not dirty, as if
        // read from the database.
        customer.SetValueFromDataSource(values);
        return customer;
    }

    [Fact]
    public void EntityTracksNewDirtyAndExistingState()
    {
        var customer = new Customer();
        Assert.True(customer.IsNew);
        Assert.False(customer.IsDirty);
        Assert.False(customer.IsExisting);

        customer.Name = "Bob";
        Assert.True(customer.IsDirty);
        // Passing true returns only dirty values, while the default returns one value per table
        // field.
        Assert.Equal(new[] { "name" }, customer.GetFieldValueCollection(true).Fields.ToList().Select(f => f.Name));
        Assert.Equal(CustomerFields.Table.Count, customer.GetFieldValueCollection().Count);

        var loaded = Loaded();
        Assert.False(loaded.IsNew);
        Assert.True(loaded.IsExisting);
        Assert.False(loaded.IsDirty);

        // Assigning the value already held leaves the entity clean. Only a real change, such as 3
        // to 4, sets IsDirty.
        loaded.Score = 3;
        Assert.False(loaded.IsDirty);
        loaded.Score = 4;
        Assert.True(loaded.IsDirty);
        loaded.ResetDirty();
        Assert.False(loaded.IsDirty);
    }

    [Fact]
    public void FieldValueCollectionTakesTheValuesOfAHashtable()
    {
        var values = Loaded().GetFieldValueCollection();

        // The copy is built from the SetValues hashtable and keeps the same count and values.
        var copy = new FieldValueCollection(values.SetValues);
        copy.SetValues = values.SetValues;

        Assert.Equal(values.Count, copy.Count);
        Assert.Equal(3, copy[CustomerFields.Score.Field].Value);
    }

    [Fact]
    public void KeySetByHandLeavesTheEntityNew()
    {
        var customer = new Customer();
        customer.SetValue(CustomerFields.Id.Field, 5);

        // A key set by hand makes IsExisting true while IsNew stays true.
        Assert.True(customer.IsNew);
        Assert.True(customer.IsExisting);
        // Setting a field that belongs to another table throws.
        Assert.Throws<Exception>(() => customer.SetValue(OrderFields.Amount.Field, 1));
    }

    [Fact]
    public void FieldValueConvertsToTheFieldType()
    {
        // An enum field accepts either the member name or its index: "Blocked" and 1 both give
        // Blocked.
        Assert.Equal(CustomerStatus.Blocked, new FieldValue(CustomerFields.Status.Field, "Blocked").Value);
        Assert.Equal(CustomerStatus.Blocked, new FieldValue(CustomerFields.Status.Field, 1).Value);
        Assert.Equal(12, new FieldValue(CustomerFields.Score.Field, "12").Value);
        Assert.Equal(12, new FieldValue(CustomerFields.Score.Field, 12L).Value);
        // An empty string becomes null for an int field. The minimum date counts as null.
        Assert.Null(new FieldValue(CustomerFields.Score.Field, "").Value);
        Assert.True(new FieldValue(CustomerFields.Created.Field, "0001-01-01").isNull);
        Assert.True(new FieldValue(typeof(bool), "1").As<bool>());
        Assert.Equal(Guid.Empty, new FieldValue(CustomerFields.Token.Field, Guid.Empty.ToString()).Value);

        var expression = new FieldValueExpression("NOW()");
        var value = new FieldValue(CustomerFields.Created.Field, expression);
        Assert.Same(expression, value.Value);
    }

    [Fact]
    public void FieldValueMarksDirtyOnlyOnRealChanges()
    {
        var value = new FieldValue(CustomerFields.Score.Field, 1);
        Assert.False(value.IsDirty);

        // "1" converts to the same int 1, so it is not a change. Setting null is a change.
        value.Value = "1";
        Assert.False(value.IsDirty);

        value.Value = null;
        Assert.True(value.IsDirty);
        Assert.True(value.isNull);
    }

    [Fact]
    public void FieldValueComparesNullsAfterValuesAndStringsIgnoringCase()
    {
        var score = new FieldValue(CustomerFields.Score.Field, 5);
        Assert.True(score.Equal("5"));
        // Nulls sort after values: 5 compared with null gives -1, and null compared with 5 gives
        // 1.
        Assert.Equal(-1, score.Compare((object)null));
        Assert.Equal(1, new FieldValue(CustomerFields.Score.Field).Compare(5));
        Assert.True(new FieldValue(CustomerFields.Name.Field, "abc").Equal("ABC"));
        // Comparing an int field with a string field throws FieldTypesDontMatchException.
        Assert.Throws<QuaraNo.Orm.Exceptions.FieldTypesDontMatchException>(() => score.Compare(new FieldValue(CustomerFields.Name.Field, "5")));
    }

    [Fact]
    public void AsNewCopiesEverythingButThePrimaryKey()
    {
        // The copy is new and has no key, but keeps the other values, Ann and 3.
        var copy = Loaded().AsNew();

        Assert.True(copy.IsNew);
        Assert.False(copy.IsExisting);
        Assert.Equal("Ann", copy.Name);
        Assert.Equal(3, copy.Score);
    }

    [Fact]
    public void AsEntityAndSetValueExtensions()
    {
        // AsEntity loads values like a data-source read, so the entity is not dirty.
        var customer = new Dictionary<iMetaDataField, object> { [CustomerFields.Name.Field] = "Cid" }.AsEntity<Customer>();
        Assert.Equal("Cid", customer.Name);
        Assert.False(customer.IsDirty);

        // SetValue returns true only when the value actually changed.
        Assert.True(customer.SetValue(CustomerFields.City, "Bonn"));
        customer.ResetDirty();
        Assert.False(customer.SetValue(CustomerFields.City, "Bonn"));

        var before = new Dictionary<string, object>();
        var after = new Dictionary<string, object>();
        // The before and after dictionaries are keyed by the field name, holding the old and new
        // value.
        Assert.True(customer.SetValue(CustomerFields.Name, "Dan", before, after));
        Assert.Equal("Cid", before["name"]);
        Assert.Equal("Dan", after["name"]);

        // A 60-character string is cut to the field's MaxLength of 50.
        customer.SetValue(CustomerFields.Name, new string('x', 60));
        Assert.Equal(50, customer.Name.Length);
    }
}

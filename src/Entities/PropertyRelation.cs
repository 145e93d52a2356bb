using QuaraNo.Orm.MetaData;

namespace QuaraNo.Orm.Entities;

public class PropertyRelation
{
    public System.Reflection.PropertyInfo? Property { get; set; }
    /// <summary>
    /// For sub-lists. Only insert one item, and use that intended
    /// </summary>
    public bool Unique { get; set; }

    /// <summary>
    /// The field the property is mapped to
    /// </summary>
    public object? FieldReference { get; set; }

    public EntityProjectorProperty? ValueType { get; set; }
    public List<PropertyRelation>? Children { get; set; }
}

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// Marks a class that describes a table through its EntityField properties.
    /// </summary>
    public interface iEntityFields
    {
    }
}

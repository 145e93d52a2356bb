namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// Settings an entity provider handler is made from.
    /// </summary>
    public class EntityProviderHandlerSettings
    {
    }
}

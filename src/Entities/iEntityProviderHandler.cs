namespace QuaraNo.Orm.Entities
{

    /// <summary>
    /// Defines the interface class between entity class and db provider host
    /// </summary>
    public interface IEntityProviderHandler
    {
        /// <summary>
        /// Provider the entity uses for database access.
        /// </summary>
        iDBProvider DataAccessProvider { get; }
    }
}

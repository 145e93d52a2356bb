namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// Joins a provider with the schema service that keeps its tables up to date.
    /// </summary>
    public class EntityProviderHandler : IEntityProviderHandler
    {
        /// <summary>
        /// Automatic schema updates are off when the provider or its settings disable them.
        /// </summary>
        public EntityProviderHandler(iDBProvider provider)
        {
            DataAccessProvider = provider;
            SchemaService = new EntitySchemaService
            {
                DisableAutoSchemaUpdates = provider.DisableSchemaUpdates || (provider.Settings?.DisableAutoSchemaUpdates ?? false)
            };
        }

        public iDBProvider DataAccessProvider { get; }

        public EntitySchemaService SchemaService { get; }
    }
}

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// Holds the provider handler a program registers, so EntityHelper.Create can find it.
    /// </summary>
    public static class EntityProviderHelperManager
    {
        private static IEntityProviderHandler? _handler;

        public static void Register(IEntityProviderHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Throws NoProviderAvailableException when no handler of type T is registered.
        /// </summary>
        public static T Get<T>() where T : IEntityProviderHandler
        {
            return _handler is T handler ? handler : throw new NoProviderAvailableException();
        }
    }
}

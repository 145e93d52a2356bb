namespace QuaraNo.Orm
{
    /// <summary>
    /// This function gives access to the size number of elements in the container.
    /// Its not supported by all providers
    /// </summary>
    public interface iWillowDataCollectionCount
    {
        /// <summary>
        /// Number of elements, for providers that can report it.
        /// </summary>
        int Count { get; }
    }

}

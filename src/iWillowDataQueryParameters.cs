namespace QuaraNo.Orm
{
    /// <summary>
    /// Funcionality of non access provider classes (Records)
    /// </summary>
    public interface iWillowDataQueryParameters
    {
        /// <summary>
        /// Query that produced the data.
        /// </summary>
        Query Query { get; }
        /// <summary>
        /// Fields the query selected.
        /// </summary>
        MetaDataFieldCollection Fields { get; }
    }
}

namespace QuaraNo.Orm
{
    /// <summary>
    /// Funcionality of non access provider classes (Records)
    /// </summary>
    /// 
    public interface iWillowDataProvider
    {
        /// <summary>
        /// Provider behind this data.
        /// </summary>
        iDBProvider Provider { get; }
    }
}

namespace QuaraNo.Orm.MetaData
{
    /// <summary>
    /// Field type the provider gives a column whose database type it does not know.
    /// </summary>
    public class OrmUserDefinedField
    {
    }
}

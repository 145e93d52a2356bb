/*
 * Reports whether a provider allows primary key changes in data and in the schema.
 */
namespace QuaraNo.Orm
{
    public interface IProviderFeatures
    {
        bool PrimaryKeyUpdateAllowed { get; }

        bool PrimaryKeySchemaUpdateAllowed { get; }
    }
}

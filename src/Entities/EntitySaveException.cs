/*
 * Exception for a failed entity save that keeps the provider's SQL text and error beside the
 * result's inner exception.
 */
namespace QuaraNo.Orm.Entities;

public class EntitySaveException : Exception
{
    public EntitySaveException() : base() {}
    public EntitySaveException(string msg) : base(msg) {}

    public EntitySaveException(iEntity entity, ProviderResult result) : base("Could not save " + entity.GetType().Name,result.Ex)
    {
        Sql = result.Sql;
        ProviderError = result.Error;
    }

    public string? Sql {get;private set;}
    public string? ProviderError {get;private set;}
}

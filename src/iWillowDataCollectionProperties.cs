/*
 * Looks up a named string property of a data collection.
 */
namespace QuaraNo.Orm
{
    public interface iWillowDataCollectionProperties
    {
        string GetProperty(string property);
    }
}

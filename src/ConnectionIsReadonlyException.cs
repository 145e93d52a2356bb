/*
 * Adds no message or data to OrmException, so callers tell it apart only by its type.
 */
namespace QuaraNo.Orm
{
    public class ConnectionIsReadonlyException : OrmException
	{
	}
}

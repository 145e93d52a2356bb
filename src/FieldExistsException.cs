/*
 * Adds nothing to OrmException, so callers tell it apart only by its type.
 */
namespace QuaraNo.Orm
{
    public class FieldExistsException : OrmException
    {
    }
}

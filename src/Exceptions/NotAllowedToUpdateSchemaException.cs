/*
 * Declares an OrmException subtype whose only constructor takes no arguments.
 */
namespace QuaraNo.Orm.Exceptions
{
    public class NotAllowedToUpdateSchemaException : OrmException
    {
        public NotAllowedToUpdateSchemaException() : base() { }
    }
}

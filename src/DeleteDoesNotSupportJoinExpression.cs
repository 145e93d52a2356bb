/*
 * An OrmException with no message of its own, told apart from other ORM errors only by its type.
 */
namespace QuaraNo.Orm
{
    public class DeleteDoesNotSupportJoinExpression : OrmException
    {
		public DeleteDoesNotSupportJoinExpression() : base() { }
	}
}

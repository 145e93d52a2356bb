/*
 * An OrmException whose message names the missing field by name or by index; index 3 gives "Field
 * with index 3 does not exist".
 */
namespace QuaraNo.Orm
{
	public class FieldDoesNotExistException : OrmException
	{
		public FieldDoesNotExistException() : base() { }

		public FieldDoesNotExistException(string fieldname)
			: base(string.Format("Field {0} does not exist", fieldname)) { }

		public FieldDoesNotExistException(int index)
			: base(string.Format("Field with index {0} does not exist", index)) { }
	}
}

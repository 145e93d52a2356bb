/*
 * Base type of the ORM's own errors, offering the usual empty, message and
 * message-with-inner-exception constructors.
 */
namespace QuaraNo.Orm
{

	public class OrmException : System.Exception
	{
		public OrmException() : base() { }

		public OrmException(string msg) : base(msg) { }

		public OrmException(string message, System.Exception innerException) : base(message, innerException) { }
	}

}

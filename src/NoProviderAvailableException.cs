/*
 * Adds only a parameterless constructor to OrmException, so callers tell it apart only by its
 * type.
 */
namespace QuaraNo.Orm
{
	public class NoProviderAvailableException : OrmException
	{
		public NoProviderAvailableException() : base() { }
	}
}

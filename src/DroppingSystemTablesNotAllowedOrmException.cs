/*
 * An OrmException whose message names the table when one is given. Concatenation turns a null
 * table or name into an empty string in the message.
 */
namespace QuaraNo.Orm
{
    public class DroppingSystemTablesNotAllowedOrmException : OrmException
	{

		public DroppingSystemTablesNotAllowedOrmException()
			: base("Dropping a system table isn't allowed") { }

		public DroppingSystemTablesNotAllowedOrmException(iMetaDataTable metaDataTable)
			: base("Dropping the system table " + metaDataTable?.Name + " isn't allowed") { }

	}
}

/*
 * Holds the static table slot read by EntityFieldsBase<T> for each T.
 */
using QuaraNo.Orm.Entities;
namespace QuaraNo.Orm.Entities;

public abstract class EntityFieldsBaseBase<T> {

   protected static iMetaDataTable CurrentTable { get; set; }
}

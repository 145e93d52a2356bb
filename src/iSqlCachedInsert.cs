/*
 * Cached insert contract that accepts rows as object arrays, ArrayLists or field value collections
 * and uses a provider and field mapping. Save writes the rows, and OnBeforeSave exposes a hook for
 * code that runs before saving.
 */
using System.Collections;

namespace QuaraNo.Orm
{
    public interface iSqlCachedInsert : iCachedStorageBase
    {
        iDBProvider Provider { get; set; }

        MetaDataFieldMapping Mapping { get; set; }

        ProviderResult Add(object[] fields);

        ProviderResult Add(ArrayList fields);

        ProviderResult Add(FieldValueCollection fields);

        ProviderResult Save();

        BeforeSaveDelegate OnBeforeSave { get; set; }
    }
}

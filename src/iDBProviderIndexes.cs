/*
 * Index access contracts. The handler reads, adds and drops indexes for a table over a given
 * connection. The provider-level interface offers GetIndexes directly and also exposes that
 * handler.
 */
using System.Data;

namespace QuaraNo.Orm
{
    public interface iDBProviderIndexHandler
    {
        MetaDataIndexCollection GetIndexes(IDbConnection conn, iMetaDataTable imdt);

        ProviderResult Add(IDbConnection connection, iMetaDataTable mdt, iMetaDataIndex index);

        ProviderResult Drop(IDbConnection conn, iMetaDataTable imdt, iMetaDataIndex index);
    }

    public interface iDBProviderIndexes
    {
        MetaDataIndexCollection GetIndexes(IDbConnection conn, iMetaDataTable imdt);

        iDBProviderIndexHandler Indexes { get; }
    }
}

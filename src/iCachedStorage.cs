/*
 * Contract for disposable record caches that expose a cached-record count, can be cleared and
 * accept new records.
 */
using System;

namespace QuaraNo.Orm
{
    public interface iCachedStorageBase : IDisposable
    {
        uint NrCachedRecords { get; set; }

        void Clear();
    }

    public interface iCachedStorage : iCachedStorageBase
    {
        ProviderResult Add(iWillowDataCollectionRecord record);
    }
}

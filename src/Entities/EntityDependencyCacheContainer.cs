/*
 * Caches a TOutput and refreshes it when the metadata tables behind its Dependencies fields
 * change. GetObject runs ValidateHashCache, which first snapshots each dependency table's
 * UpdateCounter and then runs the base checks. It flags an update if any counter moved or, when
 * ValidateLastModified is set, if the EntityHelper reports a table's last-modified change. Without
 * an update the cached value is returned; otherwise UpdateCacheLocked receives the refresh
 * delegate, which is MethodCall unless one is passed in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuaraNo.Common.Caching;

namespace QuaraNo.Orm.Entities
{
    public abstract class EntityDependencyCacheContainer<TOutput> : CacheContainer<TOutput>
        where TOutput : class
    {

        /// <summary>
        /// Maps each dependency table to the UpdateCounter last seen for it; it stays null until
        /// the first validation.
        /// </summary>
        protected ConcurrentDictionary<iMetaDataTable, long> _metadataUpdateCounter = null;

        public virtual bool? Blocking { get; set; } = true;
        public virtual bool ValidateLastModified { get; set; } = true;

        public EntityDependencyCacheContainer() : base()
        {
        }

        public EntityDependencyCacheContainer(ICacheControlService cacheControl) : base(cacheControl)
        {
        }

        public virtual List<iEntityField> Dependencies { get; set; }
        public virtual Func<TOutput> MethodCall { get; set; } = null;

        /// <summary>
        /// The result has one entry per distinct table, because TryAdd keeps the first entry; with
        /// no dependencies it is empty.
        /// </summary>
        protected virtual ConcurrentDictionary<iMetaDataTable, long> SetupMetaDataUpdateCounterList()
        {
            var counterstorage = new ConcurrentDictionary<iMetaDataTable, long>();
            if (Dependencies.IsEmpty())
            {
                return counterstorage;
            }
            foreach (var item in Dependencies)
            {
                counterstorage.TryAdd(item.Field.Parent, item.Field.Parent.UpdateCounter);
            }
            return counterstorage;
        }

        /// <summary>
        /// With no dependencies this is always false. For each distinct table, a missing or
        /// different stored counter is overwritten and counts as a change: with 5 stored and 6
        /// current, it stores 6 and returns true, and the next call returns false. Any stops at the
        /// first change, so tables after it are stored on a later call.
        /// </summary>
        protected virtual bool MatchMetadataCounters()
        {
            if (Dependencies.IsEmpty())
            {
                return false;
            }
            var dictionary = Dependencies.GroupBy(e => e.Field.Parent)
                .ToDictionary(e => e.Key, v => v.Key.UpdateCounter);
            return dictionary.Where(g =>
            {
                var updates = g.Key.UpdateCounter;
                long fromStorage = 0;
                if(!_metadataUpdateCounter.TryGetValue(g.Key, out fromStorage) || fromStorage != updates)
                {
                    _metadataUpdateCounter[g.Key] = updates;
                    return true;
                }
                return false;
            }).Any();
        }


		public virtual TOutput GetObject()
		{
            // The helper is disposed as soon as the value has been returned.
            using(var entityHelper = EntityHelper.Create())
            {
			    return this.GetObject(entityHelper, MethodCall);
            }
		}

		public virtual TOutput GetObject(Func<TOutput> cacheUpdate)
		{
            using(var entityHelper = EntityHelper.Create())
            {
			    return this.GetObject(entityHelper, cacheUpdate);
            }
		}

        public virtual TOutput GetObject(EntityHelper entityHelper, Func<TOutput> cacheUpdate)
        {
            // now is passed by reference so overrides can change the time handed to
            // UpdateCacheLocked.
            var now = DateTime.Now;
            var needsUpdate = false;
            return ValidateUpdateCache(ref needsUpdate, ref now, entityHelper, cacheUpdate);
        }

        private TOutput ValidateUpdateCache(ref bool needsUpdate, ref DateTime now,EntityHelper entityHelper, Func<TOutput> cacheUpdate)
        {
            ValidateHashCache(ref needsUpdate, ref now, entityHelper);
            if (!needsUpdate)
            {
                return this._cache;
            }
            return UpdateCacheLocked(cacheUpdate, now);
        }

        /// <summary>
        /// Callers that use the base two-argument check still get the dependency checks, through a
        /// short-lived EntityHelper.
        /// </summary>
        protected override void ValidateHashCache(ref bool needsUpdate, ref DateTime now)
        {
            using(var entityHelper = EntityHelper.Create())
            {
                ValidateHashCache(ref needsUpdate, ref now, entityHelper);
            }
        }

        protected virtual void ValidateHashCache(ref bool needsUpdate, ref DateTime now, EntityHelper entityHelper)
        {
            // Double-checked lock, so the snapshot is built once even when several threads
            // validate at the same time.
            if (_metadataUpdateCounter == null)
            {
                lock (this)
                {
                    if (_metadataUpdateCounter == null)
                    {
                        _metadataUpdateCounter = this.SetupMetaDataUpdateCounterList();
                    }
                }
            }
            // The base check runs first, then the counters, then last-modified; each step can only
            // set needsUpdate to true and never clears it.
            base.ValidateHashCache(ref needsUpdate, ref now);
            if (MatchMetadataCounters())
            {
                needsUpdate = true;
            }
            if (ValidateLastModified && ValidateMetadataLastModified(entityHelper))
            {
                needsUpdate = true;
            }
        }

        protected virtual bool ValidateMetadataLastModified(EntityHelper entityHelper)
        {
            var result = Dependencies;
            if(result == null)
            {
                return false;
            }
            // Count visits every dependency field, so ValidateLastModifiedChanged runs for each
            // one, once per field even when fields share a table, and does not stop at the first
            // change.
            return result.Count(entityField =>
            {
                if(!entityHelper.ValidateLastModifiedChanged(entityField.Field.Parent))
                {
                    return false;
                }
                return true;
            }) > 0;
        }

    }
}

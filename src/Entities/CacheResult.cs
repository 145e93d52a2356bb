/*
 * Cache container that refreshes its value when a caller-supplied hash changes, on top of the
 * dependency checks of EntityDependencyCacheContainer.
 */
using System;
using QuaraNo.Common.Caching;

namespace QuaraNo.Orm.Entities
{
    public class CacheResult<TOutput> : EntityDependencyCacheContainer<TOutput>
        where TOutput : class
    {
        protected object _Hash = null;
        public CacheResult() : base()
        {
        }

        public virtual Func<object> HashUpdate { get; set; } = null;

        protected virtual void ValidateHash(ref bool needsUpdate)
        {
            var updateHasHash = HashUpdate?.Invoke();
            // A null from HashUpdate, or no delegate at all, leaves needsUpdate as it was; a
            // different non-null value is stored and forces a refresh, so the next identical value
            // does not.
            if (updateHasHash != null && !updateHasHash.Equals(this._Hash))
            {
                this._Hash = updateHasHash;
                needsUpdate = true;
            }
        }
        protected override void ValidateHashCache(ref bool needsUpdate, ref DateTime now, EntityHelper entityHelper)
        {
            base.ValidateHashCache(ref needsUpdate, ref now, entityHelper);
            ValidateHash(ref needsUpdate);
        }
    }
}

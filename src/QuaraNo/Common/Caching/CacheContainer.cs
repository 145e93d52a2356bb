using System;

namespace QuaraNo.Common.Caching
{
	/// <summary>
	/// Holds one cached value; subclasses decide when it is stale, and the update runs under a lock.
	/// </summary>
	public abstract class CacheContainer<T> where T : class
	{
		protected T? _cache;

		private readonly object _lock = new object();
		private DateTime _updated = DateTime.MinValue;

		public CacheContainer()
		{
		}

		/// <summary>
		/// A null cache control service is accepted and skips registration.
		/// </summary>
		public CacheContainer(ICacheControlService cacheControl)
		{
			cacheControl?.Register(GetType());
		}

		/// <summary>
		/// The value needs an update while nothing is cached.
		/// </summary>
		protected virtual void ValidateHashCache(ref bool needsUpdate, ref DateTime now)
		{
			if (_cache == null)
				needsUpdate = true;
		}

		/// <summary>
		/// Runs the update and keeps its result. A caller that waited for the lock while another
		/// thread updated after its own check took "now" gets that newer value instead.
		/// </summary>
		protected virtual T UpdateCacheLocked(Func<T> cacheUpdate, DateTime now)
		{
			lock (_lock)
			{
				if (_cache != null && _updated > now)
					return _cache;

				_cache = cacheUpdate();
				_updated = DateTime.Now;
				return _cache;
			}
		}

		protected virtual T ValidateUpdateGetCache(ref bool needsUpdate, ref DateTime now, Func<T> cacheUpdate)
		{
			ValidateHashCache(ref needsUpdate, ref now);
			if (!needsUpdate)
				return _cache!;

			return UpdateCacheLocked(cacheUpdate, now);
		}
	}
}

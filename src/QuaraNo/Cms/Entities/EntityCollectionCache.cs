/*
 * Caches the full list of one entity type and reloads it when the table's update counter or
 * last-modified time has changed. A prototype entity, created once, supplies the table metadata.
 * Each check swaps the latest counter and timestamp into fields and compares them with the stored
 * ones, so a change is reported once and then counts as seen. Reloading goes through
 * GetCollection, which replaces the cached list and raises the empty and update events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using QuaraNo.Common;
using QuaraNo.Common.Caching;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{

	public class EntityCollectionCache<T> : CacheContainer<List<T>> where T : iEntity, new()
	{

		public delegate void EntityCollectionCacheUpdateDelegate();
		public delegate void EntityCollectionOnEmptyDelegate();

		/// <summary>
		/// Created once with new T() only to reach the table metadata and the last-modified lookup.
		/// </summary>
		protected readonly iEntity _entity;

		/// <summary>
		/// Both start at 0, so the first counter check reports a change unless the table's counter
		/// is also 0.
		/// </summary>
		protected long _entityUpdateCounter = 0;
		protected long _entityLastUpdate = 0;

		public virtual bool ValidateLastModified { get; set; } = true;

		public EntityCollectionCache()
		{
			_entity = new T();
		}

		public EntityCollectionCache(ICacheControlService cacheControl)
			: this()
		{
			if (cacheControl is not null)
			{
				// Registers this cache's concrete type with the cache control service, if one is
				// given.
				cacheControl.Register(GetType());
			}
		}

		public event EntityCollectionCacheUpdateDelegate? OnUpdate;

		public event EntityCollectionOnEmptyDelegate? OnEmptyCollection;

		public virtual List<T> GetObject()
		{
			// now and needsUpdate are passed by reference into the base validation, which may
			// change them.
			var now = DateTime.Now;
			var needsUpdate = false;

			return ValidateUpdateGetCache(
				ref needsUpdate,
				ref now,
				() => GetCollection()
			);
		}

		public virtual List<T> Collection => GetObject();

		/// <summary>
		/// Both checks run every time, even when the first already asks for an update, so both
		/// stored markers stay current; the last-modified check only while ValidateLastModified
		/// is set.
		/// </summary>
		protected override void ValidateHashCache(ref bool needsUpdate, ref DateTime now)
		{
			base.ValidateHashCache(ref needsUpdate, ref now);

			using (var entityHelper = EntityHelper.Create())
			{
				if (ValidateAndSetEntityUpdateCounter()){
					needsUpdate = true;
				}

				if (ValidateLastModified && ValidateMetadataLastModified(entityHelper))
				{
					needsUpdate = true;
				}
			}
		}

		protected virtual bool ValidateAndSetEntityUpdateCounter()
		{
			var entityUpdateCounter = _entity.MetaDataTable.UpdateCounter;

			// Exchange stores the current counter and returns the previous one in one atomic step.
			// With 4 stored and 5 current it returns true and stores 5; the next call sees 5 and 5
			// and returns false.
			return Interlocked.Exchange(ref _entityUpdateCounter, entityUpdateCounter) !=
				entityUpdateCounter;
		}

		protected virtual bool ValidateMetadataLastModified(EntityHelper entityHelper)
		{
			// A table with no last-modified time maps to DateTime.MinValue, whose Ticks is 0; this
			// matches the initial stored value, so it never triggers a reload on its own.
			var entityLastUpdate = (entityHelper.TableLastModified(_entity)??DateTime.MinValue).Ticks;
			return  Interlocked.Exchange(ref _entityLastUpdate, entityLastUpdate) !=
				entityLastUpdate;
		}

		protected virtual List<T> GetCollection()
		{
			using (var eh = EntityHelper.Create())
			{
				_cache = eh.FetchCollection<T>();

				// OnEmptyCollection fires before OnUpdate, and handlers of both find the new list
				// already in _cache.
				if (_cache.IsEmpty())
				{
					OnEmptyCollection?.Invoke();
				}

				OnUpdate?.Invoke();

				return _cache;
			}
		}

	}

}

/*
 * Typed cache container that adds only constructors; all entity-dependency refresh behaviour comes
 * from EntityDependencyCacheContainer.
 */
using System.Collections.Concurrent;
using QuaraNo.Common.Caching;

namespace QuaraNo.Orm.Entities
{
	public class CacheMethodOutput<TOutput> : EntityDependencyCacheContainer<TOutput> where TOutput : class
	{
		public CacheMethodOutput() : base()
		{
		}

		public CacheMethodOutput(ICacheControlService cacheControl) : base(cacheControl)
		{
		}
	}
}

using System;

namespace QuaraNo.Common.Caching
{
	/// <summary>
	/// Service that keeps track of the cache types in use.
	/// </summary>
	public interface ICacheControlService
	{
		void Register(Type cacheType);
	}
}

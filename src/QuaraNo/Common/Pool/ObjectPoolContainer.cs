using System.Collections.Concurrent;

namespace QuaraNo.Common.Pool
{
	/// <summary>
	/// Keeps returned objects for reuse.
	/// </summary>
	public class ObjectPoolContainer<T>
	{
		protected readonly ConcurrentBag<T> _objects = new ConcurrentBag<T>();

		/// <summary>
		/// The object is cleared before it is kept.
		/// </summary>
		public virtual void ReturnToPool(T item)
		{
			if (item is PoolContainerObject<T> poolObject)
				poolObject.Clear();

			_objects.Add(item);
		}
	}
}

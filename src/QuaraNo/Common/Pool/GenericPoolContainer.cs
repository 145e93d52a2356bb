namespace QuaraNo.Common.Pool
{
	/// <summary>
	/// Hands out a kept object, or a new one, each with this pool as its handler.
	/// </summary>
	public class GenericPoolContainer<T> : ObjectPoolContainer<T>
		where T : PoolContainerObject<T>, new()
	{
		public virtual T GetObject()
		{
			if (!_objects.TryTake(out var item))
				item = new T();

			item.SetPoolHandler(this);
			return item;
		}
	}
}

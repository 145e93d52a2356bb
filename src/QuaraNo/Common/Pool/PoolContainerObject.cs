namespace QuaraNo.Common.Pool
{
	/// <summary>
	/// An object that can live in a pool: it knows its pool and can be cleared for reuse.
	/// </summary>
	public interface PoolContainerObject<T>
	{
		void SetPoolHandler(ObjectPoolContainer<T> pool);

		bool HasPoolHandler { get; }

		void Clear();
	}
}

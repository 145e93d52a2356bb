using System.Collections;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Base Class for all provider independent entity containers
    /// Provides vcollection functionality(GetEnumerator)
    /// </summary>
    public interface iWillowDataCollection : IEnumerable
    {
        /// <summary>
        /// clears the stored data
        /// </summary>
        void Clear();
    }
}

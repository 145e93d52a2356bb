/*
 * Keeps a registry of table metadata looked up by name, ignoring case. Add works under a lock on a
 * copy of the list and then swaps the reference, so readers enumerating or searching the old list
 * are not disturbed. A lookup by name that misses scans types implementing iEntityFields for an
 * EntityTableAttribute naming the table, runs their static initializers, and searches again,
 * finding the table if an initializer registered it.
 */
using System.Collections;
using System.Reflection;

namespace QuaraNo.Orm.Entities
{
    public class EntityMetaDataCollectionProvider : iMetaDataCollectionProvider
    {
        private List<iMetaDataTable> _collection = new List<iMetaDataTable>();
        private readonly object _lock = new object();
        public IEnumerator GetEnumerator()
        {
            return _collection.GetEnumerator();
        }
        public bool Contains(string TableName)
        {
            // Only searches what is already registered; unlike the name indexer, it does not run
            // type initializers.
            return _collection.FirstOrDefault(k => string.Equals(k.Name, TableName, StringComparison.OrdinalIgnoreCase)) != null;
        }
        public iMetaDataCollectionProvider Add(iMetaDataTable imdt)
        {
            lock (_lock)
            {
                var newCollection = new List<iMetaDataTable>(_collection);
                // A table with the same name, compared ignoring case, is replaced, so each name
                // appears at most once.
                var match = newCollection.FirstOrDefault(t => string.Equals(t.Name, imdt.Name, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                    newCollection.Remove(match);
                newCollection.Add(imdt);
                _collection = newCollection;
            }
            return this;
        }
        public iMetaDataTable this[string TableName]
        {
            get
            {
                var match = _collection.FirstOrDefault(t => string.Equals(TableName, t.Name, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                {
                    // try to find the type
                    var types = QuaraNo.Common.Types.FindTypesWithInterface(typeof(iEntityFields));
                    // The loop does not stop at a match: every type whose attribute names the
                    // table has its initializer run, and match holds the last search's result.
                    foreach (var type in types)
                    {
                        var tableAtr = type.GetTypeInfo().GetCustomAttribute<EntityTableAttribute>();
                        if (tableAtr != null && string.Equals(tableAtr.TableName, TableName, StringComparison.OrdinalIgnoreCase))
                        {
                            type.GetTypeInfo().TypeInitializer.Invoke(null, null);
                            match = _collection.FirstOrDefault(t => string.Equals(TableName, t.Name, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                }

                return match;
            }
        }
        /// <summary>
        /// Index follows order of addition; a replaced table moves to the end.
        /// </summary>
        public iMetaDataTable this[int index]
        {
            get { return _collection[index]; }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Registry of tables keyed by lowercased name, so lookups ignore case. Writers replace the
    /// whole dictionary under a lock instead of changing it in place, so readers never see a
    /// partial update.
    /// </summary>
    public class MetaDataCollection : iMetaDataCollectionProvider, IEnumerable
	{
		Dictionary<string, iMetaDataTable> _table = new Dictionary<string, iMetaDataTable>();

        public bool Contains(string TableName)
        {
            if (String.IsNullOrEmpty(TableName)) return false;
            return _table.ContainsKey(TableName.ToLower());
        }

		public iMetaDataTable this[string TableName]
		{
			get
			{
				if (String.IsNullOrEmpty(TableName)) throw new MissingTableNameException();

				string TableName_Lower = TableName.ToLower();
                
                // Reads go through a local copy so the check and the fetch use the same dictionary
                // even if a writer swaps it in between.
                Dictionary<string, iMetaDataTable> _table2 = this._table; //Thread safe
				if (_table2.ContainsKey(TableName_Lower) == false)
					throw new TableDoesNotExistsException(TableName);
                
				return _table2[TableName_Lower];
			}
		}
		/// <summary>
		/// Walks the dictionary in enumeration order, costing O(n) per call; an index outside the
		/// range throws IndexOutOfRangeException.
		/// </summary>
		public iMetaDataTable this[int index]
		{
			get
			{
				int i = 0;
				foreach(KeyValuePair<string, iMetaDataTable> kv in this._table)
				{
					if (i++ == index) return kv.Value;
				}
				throw new IndexOutOfRangeException();
			}
		}
		public int Count
		{
			get { return _table.Count; }
		}
        public iMetaDataCollectionProvider Add(iMetaDataTable imdt)
        {
            return Replace(imdt);
        }
		/// <summary>
		/// Adding a table with the same name, in any letter case, replaces the existing entry.
		/// </summary>
		public iMetaDataCollectionProvider Replace(iMetaDataTable imdt)
		{
			lock(this)
			{
				// Take advantage of thread safe read operations by having multiple
				// readers and 1 writer working on a different dictionary. At the end of
				// the add, assign the switch to the class variable
				// Make sure this is an atomic operation.

				if (imdt == null) throw new MissingTableException();
				Dictionary<string, iMetaDataTable>  _table2 = new Dictionary<string, iMetaDataTable>(this._table);
				string TableName_Lower = imdt.Name.ToLower();
				if (_table2.ContainsKey(TableName_Lower))
					_table2[TableName_Lower] = imdt;
				else
					_table2.Add(TableName_Lower, imdt);

				this._table = _table2;

			}
            return this;
		}

        /// <summary>
        /// Matches by reference, not by name; a table that is not registered leaves the registry
        /// unchanged.
        /// </summary>
        public void Remove(iMetaDataTable imdt)
        {
            lock (this)
            {
                // Take advantage of thread safe read operations by having multiple
                // readers and 1 writer working on a different dictionary. At the end of
                // the add, assign the switch to the class variable
                // Make sure this is an atomic operation.

                Dictionary<string, iMetaDataTable> _table2 = new Dictionary<string, iMetaDataTable>(this._table);
                string keyToDelete = null;
                foreach (var key in _table2.Keys)
                {
                    if (Object.ReferenceEquals(_table2[key], imdt))
                    {
                        keyToDelete = key;
                        break;
                    }
                }
                if (keyToDelete != null)
                {
                    _table2.Remove(keyToDelete);
                }
                this._table = _table2;
            }
        }

        public void Clear()
        {
            lock (this)
            {
                this._table = new Dictionary<string, iMetaDataTable>();
            }
        }

        #region custom enumerator...
        public IEnumerator GetEnumerator()
        {
            return new MetaDataTableCollectionEnumerator(_table);
        }

		/// <summary>
		/// Snapshots the tables when the enumerator is created, so later adds or removes do not
		/// affect an enumeration already running.
		/// </summary>
		class MetaDataTableCollectionEnumerator : IEnumerator
		{
			private int _position = -1;
			private List<iMetaDataTable> _list = new List<iMetaDataTable>();
			//constructor
			public MetaDataTableCollectionEnumerator(Dictionary<string, iMetaDataTable> table)
			{
				foreach(KeyValuePair<string, iMetaDataTable> kv in table)
				{
					_list.Add(kv.Value);
				}
			}

			public bool MoveNext()
			{
				return ++_position < _list.Count;
			}
			public void Reset()
			{
				_position = -1;
			}
            public object Current
            {
                get
                {
                    return _list[_position];
                }
            }

        }
        #endregion
    }
}

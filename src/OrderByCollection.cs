/*
 * Keeps the sort fields of a query as field and direction pairs in insertion order;
 * MySqlQueryCommand writes them into ORDER BY in that order.
 */
using System.Collections;
using System.Collections.Generic;

namespace QuaraNo.Orm
{
	/// <summary>
	/// Fields a query is sorted by, in order, each with its direction.
	/// </summary>
	public class OrderByCollection : IEnumerable<KeyValuePair<iMetaDataField, OrderByDirection>>
	{
		private List<KeyValuePair<iMetaDataField, OrderByDirection>> _list = new List<KeyValuePair<iMetaDataField, OrderByDirection>>();

		public int Count => _list.Count;

		public OrderByCollection Add(iMetaDataField field, OrderByDirection direction)
		{
			_list.Add(new KeyValuePair<iMetaDataField, OrderByDirection>(field, direction));
			return this;
		}

		public OrderByCollection Add(OrderByCollection orderBy)
		{
			// Appends the other collection's entries after the existing ones. A field already
			// present is not removed, so it can appear twice.
			_list.AddRange(orderBy._list);
			return this;
		}

		public IEnumerator<KeyValuePair<iMetaDataField, OrderByDirection>> GetEnumerator() => _list.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

/*
 * Builds conditions into a tree. Each element is either a leaf condition or a nested collection,
 * and each element's Where says how it joins the element before it. The & and | operators leave
 * the left collection unchanged: they wrap it as the first element of a new collection and append
 * the right side, marking it Or for |. Count flattens the tree to leaf conditions, and Clone
 * copies the tree deeply.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuaraNo.Orm
{

	public class ConditionCollection : ConditionBase, ICondition
	{

		private List<ICondition> _collection = new List<ICondition>();

		public ConditionCollection() { }

		public ConditionCollection(ICondition condition)
		{
			Add(condition);
		}

		public ConditionCollection(WhereCondition @where)
		{
			Where = @where;
		}

		public ConditionCollection(WhereCondition @where, ICondition condition)
		{
			Where = @where;
			Add(condition);
		}

		/// <summary>
		/// For example (a &amp; b) | c yields a new collection [[a, b], c], with c.Where set to Or.
		/// </summary>
		public static ConditionCollection operator &(ConditionCollection cc, ICondition condition)
			=> new ConditionCollection(cc).Add(condition);

		public static ConditionCollection operator &(ConditionCollection cc, ConditionCollection cc2)
			=> new ConditionCollection(cc).Add(cc2);

		public static ConditionCollection operator |(ConditionCollection cc, ICondition condition)
			=> new ConditionCollection(cc).AddWithOr(condition);

		public static ConditionCollection operator |(ConditionCollection cc, ConditionCollection cc2)
			=> new ConditionCollection(cc).AddWithOr(cc2);

		/// <summary>
		/// The index runs over top-level elements only, while Count counts nested leaves, so Count
		/// can exceed the valid index range.
		/// </summary>
		public ICondition this[int Index] => _collection[Index];
		/// <summary>
		/// A collection has no single field or value, so both report null.
		/// </summary>
		public iMetaDataField? MetaDataField => null;

		public object? Value => null;

		/// <summary>
		/// Null is ignored; the element keeps whatever Where it already had.
		/// </summary>
		public ConditionCollection Add(ICondition c)
		{
			if (c != null)
			{
				_collection.Add(c);
			}

			return this;
		}

		public ConditionCollection AddWithOr(ICondition c)
		{
			if (c != null)
			{
				Add(WhereCondition.Or, c);
			}

			return this;
		}

		/// <summary>
		/// Unlike Add(ICondition), this overwrites the element's Where and refuses the collection
		/// itself.
		/// </summary>
		public ConditionCollection Add(WhereCondition typeCondition, ICondition c)
		{
			if (c == null)
			{
				return null;
			}

			if (c == this)
			{
				throw new Exception("Can't add myself to collection");
			}

			c.Where = typeCondition;
			_collection.Add(c);

			return this;
		}

		public ConditionCollection Add(ConditionCollection c)
		{
			if (c != null)
			{
				_collection.Add(c);
			}
			return this;
		}

		public ConditionCollection Add(WhereCondition typeCondition, ConditionCollection c)
		{
			if (c == null)
			{
				return this;
			}

			if (c == this)
			{
				throw new Exception("Can't add myself to collection");
			}

			c.Where = typeCondition;
			_collection.Add(c);

			return this;
		}

		/// <remarks>
		/// Count the complete conditions. We loop through all conditions and
		/// through sub conditions that are nested inside this.
		/// </remarks>
		public virtual int Count
		{
			get
			{
				int cnt = 0;

				foreach (var c in _collection)
				{
					// Nested collections add their leaf count: [a, [b, [c]], d] gives 4, and an
					// empty nested collection adds 0.
					if (c is ConditionCollection ccs) cnt += RecursiveCount(ccs);
					else cnt++;
				}

				return cnt;
			}
		}

		protected virtual int RecursiveCount(ConditionCollection cc)
		{
			int cnt = 0;

			// Goes through GetEnumerator, which walks the nested collection's inner list.
			foreach (var o in cc)
			{
				if (o is ConditionCollection ccs) cnt += RecursiveCount(ccs);
				else cnt++;
			}

			return cnt;
		}

		public void Clear()
		{
			_collection.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return _collection.GetEnumerator();
		}

		public ICondition Clone()
		{

			ConditionCollection ccNew = new ConditionCollection();

			// set the where condition for this level
			ccNew.Where = Where;

			// Add(ICondition) keeps each clone's Where, which each Clone copies from its original.
			foreach (ICondition original in this)
			{
				ccNew.Add(original.Clone());
			}

			return ccNew;
		}

		public void Debug()
		{
			foreach (var o in _collection)
			{
				// Prints only the runtime type of each top-level element, one line each, to
				// standard error.
				Console.Error.WriteLine("obj in coll={0}", o.GetType());
			}
		}

	}
}

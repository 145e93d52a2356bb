/*
 * Stores record collections as rows in a CollectionBase list and adds typed access to them. Add
 * and ResetDirty return the table for chaining, and ResetDirty clears the dirty flags of every
 * row. ToString prints one line per row: its index, " : " and the row's own text.
 */
using System.Collections; //for the Hashtable.
using System.Collections.Generic;
using QuaraNo.Orm.Exceptions;

namespace QuaraNo.Orm
{
	public class FieldValueTable : CollectionBase
	{
		/// <summary>
		/// Cast the items in the list to a FieldValueCollection..!
		/// </summary>
		public new  FieldValueCollection this[int index]
		{
			get
			{
				return (FieldValueCollection) List[index];
			}
		}

		public FieldValueTable Add(FieldValueCollection record)
		{
			List.Add(record);
			return this;
		}

		public FieldValueTable ResetDirty()
		{
			foreach(FieldValueCollection fvc in List)
				fvc.ResetDirty();
			return this;
		}
		public override string ToString()
		{
			string retVal = "";
			for (int i=0; i< List.Count; i++)
			{
				retVal = retVal + i.ToString() + " : " + ((FieldValueCollection)List[i]).ToString() + "\n";
			}
			return retVal;
		}
	}
}

/*
 * Keeps an ordered list of FieldValue entries, one per metadata field, that together form a
 * record. Entries are found by reference identity of the metadata field or by case-insensitive
 * name. Reading the field indexer or calling SetFieldWithValue adds a missing field instead of
 * failing. Constructors fill the list from field lists, tables, hashtables or another collection.
 * Every value passes through FieldValue's converting Value setter, so dirty flags follow the same
 * rules as for single values.
 */
using System;
using System.Collections; //for the Hashtable.
using System.Collections.Generic;
using QuaraNo.Orm.Exceptions;
using System.Text;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace QuaraNo.Orm
{
    public static class FieldValueCollectionExtensions
    {
        /// <summary>
        /// Treats a null collection like one without entries, so callers need no separate null
        /// check.
        /// </summary>
        public static bool IsEmpty([AllowNull] this FieldValueCollection collection)
        {
            return collection == null || collection.Count == 0;
        }
    }

    public class FieldValueCollection
	{
		/// <summary>
		/// Clear resets this flag to false.
		/// </summary>
		protected bool			_AsNewKeepValues = false;
		protected List<FieldValue>	_Values   = new List<FieldValue>();

		#region constructors..
		
		public FieldValueCollection()
		{
            //Create an empty FieldValueCollection
		}
        public FieldValueCollection(List<iMetaDataField> fields)
        {
            foreach (iMetaDataField fld in fields)
            {
                _CreateFieldValueObject(fld);
            }
        }
 		public FieldValueCollection(iMetaDataField field)
		{
			_CreateFieldValueObject(field);
		}
		public FieldValueCollection(FieldValueCollection fvc)
		{
			foreach(iMetaDataField f in fvc.Fields)
			{
				// Values are copied into new FieldValue objects through the Value setter, so every
				// non-null value in the copy is dirty: a clean Id=5 in fvc becomes a dirty Id=5
				// here.
				_CreateFieldValueObject(f).Value = fvc[f].Value;
			}
		}
		public FieldValueCollection(MetaDataFieldCollection table)
		{
			foreach(iMetaDataField f in table)
			{
				_CreateFieldValueObject(f);
			}
		}
		public FieldValueCollection(iMetaDataTable table)
		{
			foreach(iMetaDataField f in table)
			{
				_CreateFieldValueObject(f);
			}
		}
        public FieldValueCollection(Hashtable table)
        {
            SetValues = table;
        }
        /// <summary>
        /// The hashtable's fields come first, then each table field it lacks is added as a null
        /// value, in table order.
        /// </summary>
        public FieldValueCollection(iMetaDataTable imdt, Hashtable table)
        {
            SetValues = table;
            foreach(iMetaDataField f in imdt)
            {
                if (this[f] == null)
                    _CreateFieldValueObject(f);
            }
        }
        public FieldValueCollection(MetaDataFieldCollection fields, object[] values)
        {
            int i = 0;
			foreach(iMetaDataField f in fields)
			{
				// values is read by position in field order, so values[i] throws
				// IndexOutOfRangeException when values has fewer entries than fields.
				_CreateFieldValueObject(f).Value = values[i++];
			}
        }

		#endregion

		#region Properties..
        public virtual MetaDataFieldCollection Fields
		{
			get
			{
				// Built fresh on each read in list order, so adding to the returned collection
				// does not add entries to this record.
				MetaDataFieldCollection imdfc = new MetaDataFieldCollection();
				foreach(FieldValue fv in this)
					imdfc.Add(fv.MetaData);
				return imdfc;
			}
		}
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (_Values != null)
            {
                foreach (FieldValue fv in _Values)
                {
                    // Produces text such as "Id=5; Name=x; " with a trailing separator.
                    sb.Append(fv.Name + "=" + fv.ToString() + "; ");
                }
            }

            return sb.ToString();
        }
        public virtual int Count
		{
			get { return _Values.Count; }
		}
		public virtual void Clear()
		{
			// Entries stay in the list with their metadata; only their values and flags are
			// cleared.
			foreach(FieldValue fv in _Values)
				fv.Clear();

            _AsNewKeepValues = false;

		}
		public virtual void RemoveField(iMetaDataField field)
		{

		}
        public virtual FieldValue SetFieldWithValue(iMetaDataField field, object value)
        {
            // Matches by reference, not by name, so a copied field object, such as one in an alias
            // table, gets its own new entry.
            FieldValue fv = this._Values.FirstOrDefault(v => v.MetaData == field);
            if (fv == null) fv = _CreateFieldValueObject(field);
            fv.Value = value;
            return fv;
        }
        /// <summary>
        /// The getter builds a new Hashtable keyed by metadata field. The setter expects FieldValue
        /// entries, clears existing values first, then sets each key's value, adding the field
        /// when it is missing.
        /// </summary>
        public virtual Hashtable SetValues
        {
            get
            {
                Hashtable table = new Hashtable();
                foreach (FieldValue v in _Values)
                    table.Add(v.MetaData, v);
                return table;
            }
            set
            {
                Clear();
                foreach (iMetaDataField field in value.Keys)
                {
                   // Each entry must be a FieldValue or the cast throws. Because Clear runs first,
                   // fields missing from the table keep their entries but end up null.
                   SetFieldWithValue(field, ((FieldValue)value[field]).Value);
                }
            }
        }
		public virtual FieldValue this[int index]
		{
			get
			{
				return _Values[index];
			}
		}
		public virtual FieldValue this[string FieldName]
		{
			get
			{

				FieldValue fv = null;
				// A name containing a dot is matched against StrongName and a plain one against
				// Name, ignoring case. The first match wins, and null is returned when none
				// matches, unlike the metadata indexer.
				if (FieldName.IndexOf(".") >= 0)
				{
					foreach(FieldValue f in _Values)
					{
						if (String.Compare(f.MetaData.StrongName, FieldName, true) == 0)
						{
							fv = f;
							break;
						}
					}
				}
				else
				{
					foreach(FieldValue f in _Values)
					{
						if (String.Compare(f.MetaData.Name, FieldName, true) == 0)
						{
							fv = f;
							break;
						}
					}
				}
				return fv;
			}
		}
		public virtual FieldValue this[Entities.EntityField refField]
		{
			get
			{
				return this[refField.Field];
			}
			set
			{
				this[refField.Field] = value;
			}
		}

		public virtual FieldValue this[iMetaDataField field]
		{
			get
			{
				// Unlike the name indexer, a miss here adds a new null entry for the field and
				// returns it, so merely reading can grow the collection.
				foreach(FieldValue fld in _Values)
					if (fld.MetaData == field)
						return fld;
				
				return _CreateFieldValueObject(field);
			}
			set
			{
				FieldValue  fv = null;
				foreach(FieldValue f in _Values)
				{
					if (f.MetaData == field)
					{
						fv = f;
						break;
					}
				}
				if (fv == null)
				{
					fv = _CreateFieldValueObject(field);
				}
				// Only the raw value is copied into this collection's own entry; the assigned
				// FieldValue object is not stored, and null clears the entry.
				fv.Value = value == null ? null : value.Value;
			}
		}
		public virtual bool IsDirty
		{
			get
			{
				bool retVal = false;
				foreach(FieldValue fv in _Values)
				{
					if (fv.IsDirty)
					{
						retVal = true;
						break;
					}
				}
				return retVal;
			}
		}
		public virtual FieldValueCollection ResetDirty()
		{
			foreach(FieldValue fv in _Values)
			{
				fv.IsDirty = false;
			}
			// Returns this so the call can be chained.
			return this;
		}

		public virtual Hashtable ValueTable
		{
			get
			{
				// Returns the same table as the SetValues getter; each read builds a new
				// Hashtable.
				return this.SetValues;
			}
		}

		#endregion Properties

		#region Protected methods..
		protected virtual FieldValue _CreateFieldValueObject(iMetaDataField field)
		{
			FieldValue fv = new FieldValue(field);
			_Values.Add(fv);
			return fv;
		}
		#endregion

        public virtual bool AsNewKeepValues
        {
            get { return _AsNewKeepValues; }
            set { _AsNewKeepValues = value; }
        }


		public virtual bool IsExisting
		{
			get
			{
				bool exist = false;
				foreach(FieldValue fv in _Values)
				{
					// A record counts as existing when any primary-key field holds a value
					// unchanged since the last ResetDirty. A new record with a freshly assigned
					// key is dirty and so does not count as existing.
					if (fv.MetaData.PrimaryKey && !fv.isNull && !fv.IsDirty) exist = true;
				}
				return exist;
			}
		}

        #region IEnumerable<..> members..
        /// <summary>
        /// A public GetEnumerator is enough for foreach over FieldValue, even though the class
        /// declares no IEnumerable interface.
        /// </summary>
        public virtual IEnumerator<FieldValue> GetEnumerator()
        {
            return _Values.GetEnumerator();
        }
        #endregion
    }

    /// <summary>
    /// Carries raw expression text; FieldValue stores it without conversion and marks itself dirty.
    /// </summary>
    public class FieldValueExpression
    {
        public FieldValueExpression() { }
        public FieldValueExpression(string expression)
        {
            Expression = expression;
        }
        public string Expression { get; set; }
    }
}

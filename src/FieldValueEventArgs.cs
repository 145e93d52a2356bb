/*
 * Event arguments carrying a copy of a record. The constructor builds new FieldValue objects, so
 * handlers that change values do not touch the original collection, and the copied non-null values
 * start dirty. DebugValues lists each field as StrongName=SafeValue, one per line.
 */
using System;
using QuaraNo.Orm.Exceptions;
using System.Text;

namespace QuaraNo.Orm
{
	public class FieldValueEventArgs : EventArgs
	{
		private FieldValueCollection	_values;
		public FieldValueEventArgs(FieldValueCollection record)
		{
			_values       = new FieldValueCollection(record);
		}
		public FieldValueCollection FieldValueCollection
		{
			get 
			{
				return _values;
			}
		}

		public string DebugValues()
		{
			StringBuilder sb = new StringBuilder();
			if (_values != null)
			{
				foreach(iMetaDataField f in _values.Fields)
				{
					sb.Append(f.StrongName).Append("=").Append(_values[f].SafeValue.ToString()).Append("\n");
				}
			}
			else
			{
				sb.Append("No values set\n");
			}
			return sb.ToString();
		}
	}
}

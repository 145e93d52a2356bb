/*
 * Produces a condition value at the moment it is read, either from a caller-supplied delegate or
 * from a fixed kind such as the current time or today's date.
 */
using System;

namespace QuaraNo.Orm
{
	
	public class ConditionActiveValue : iConditionActiveValue
	{

		private ConditionActiveValueDelegate? _del;
		private eActiveValueType _type = eActiveValueType.Null;

		public ConditionActiveValue(eActiveValueType type)
		{
			_type = type;
		}

		public ConditionActiveValue(ConditionActiveValueDelegate del)
		{
			_del = del;
		}

		public eActiveValueType ActiveValueType => _type;

		public object? Value
		{
			get
			{
				// The delegate takes precedence over the type; the delegate constructor leaves the
				// type at Null.
				if (_del != null)
				{
					return _del();
				}
				
				// Each read recomputes the value: DateTomorrow read at 23:30 gives midnight of the
				// next day. Null and unknown types yield null.
				return _type switch
				{
					eActiveValueType.DateTimeNow => DateTime.Now,
					eActiveValueType.DateToday => DateTime.Now.Date,
					eActiveValueType.DateTomorrow => DateTime.Now.AddDays(1d).Date,
					eActiveValueType.Null => (object?)null,
					_ => (object?)null,
				};
			}
		}

		public iConditionActiveValue Clone()
		{
			// The clone shares the same delegate instance.
			if (_del != null)
				return new ConditionActiveValue(_del);
			else
				return new ConditionActiveValue(ActiveValueType);
		}
	}
}

/*
 * Holds the outcome of an operation: a success flag, error text and an exception. Equality with
 * another result compares only OK. The == and != operators compare OK with a bool, so a result can
 * be tested like a flag.
 */
using System;

namespace QuaraNo.Common
{

	public class ResultBase : iResultBase
	{

		public virtual bool OK { get; set; }

		public virtual string? Error { get; set; }

		public virtual Exception? Ex { get; set; }

		public override bool Equals(object? value)
		{
			// The same instance is equal; otherwise any iResultBase with the same OK is equal,
			// whatever its error text.
			if (base.Equals(value))
				return true;
			else if (value is iResultBase ret)
				return ret.OK == OK;

			return false;
		}

		public override int GetHashCode() => base.GetHashCode();

		public virtual bool Equals(bool value) => OK == value;

		/// <summary>
		/// result must not be null, since OK is read directly.
		/// </summary>
		public static bool operator ==(ResultBase result, bool equals) => result.OK == equals;

		public static bool operator !=(ResultBase result, bool equals) => (result.OK == equals) == false;

		public virtual void Set(bool ok)
		{
			// Clears the error text but leaves any earlier exception in Ex.
			OK = ok;
			Error = null;
		}

		public virtual void Set(bool ok, string error)
		{
			// Ex is left as it was.
			OK = ok;
			Error = error;
		}

		public virtual void Set(bool ok, string error, Exception Ex)
		{
			OK = ok;
			Error = error;
			this.Ex = Ex;
		}

		public virtual void Set(Exception Ex)
		{
			OK = false;
			// The message comes from the exception, which must not be null.
			Error = Ex.Message;
			this.Ex = Ex;
		}

		public virtual void Set(iResultBase result)
		{
			// Copies all three values, so an earlier exception is replaced even by null.
			OK = result.OK;
			Error = result.Error;
			Ex = result.Ex;
		}

	}

}

using System;
using System.Globalization;

namespace QuaraNo.Common
{
	/// <summary>
	/// Converts values read from a data source, or given by a caller, into a requested type.
	/// </summary>
	public static class ConvertValue
	{

		/// <summary>
		/// Null and DBNull give null, or the default of a value type that is not nullable. A
		/// nullable type converts to its underlying type; numbers use the invariant culture.
		/// </summary>
		public static object? ConvertTo(Type type, object? value)
		{
			if (value == null || value == DBNull.Value)
				return type.IsValueType && !type.IsNullable() ? Activator.CreateInstance(type) : null;

			var target = type.NormalizeFieldType();

			if (target.IsInstanceOfType(value))
				return value;

			if (target.IsEnum)
				return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);

			if (target == typeof(Guid))
				return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString()!);

			// Text such as "true" or "1" and any number give a bool; a number other than zero is true.
			if (target == typeof(bool) && value is string text)
				return bool.TryParse(text, out var flag) ? flag : System.Convert.ToDecimal(text, CultureInfo.InvariantCulture) != 0;

			if (target == typeof(string))
				return System.Convert.ToString(value, CultureInfo.InvariantCulture);

			return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}

		public static T To<T>(this object? value)
		{
			return (T)ConvertTo(typeof(T), value)!;
		}

	}
}

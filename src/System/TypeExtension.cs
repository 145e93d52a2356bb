using System.Linq;

namespace System
{
	public static class TypeExtension
	{

		public static bool IsNullable(this Type type)
			=> type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);

		/// <summary>
		/// Strips Nullable, so int? gives int; other types are returned unchanged.
		/// </summary>
		public static Type NormalizeFieldType(this Type type)
			=> Nullable.GetUnderlyingType(type) ?? type;

		/// <summary>
		/// True when the type is the interface itself or implements it.
		/// </summary>
		public static bool HasInterface(this Type type, Type interfaceType)
			=> type == interfaceType || type.GetInterfaces().Contains(interfaceType);

	}
}

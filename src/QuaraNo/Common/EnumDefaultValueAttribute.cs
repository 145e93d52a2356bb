using System;

namespace QuaraNo.Common
{
	/// <summary>
	/// Marks the enum member that stands for the default value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class EnumDefaultValueAttribute : Attribute
	{
	}
}

using System;

namespace QuaraNo.Common
{
	/// <summary>
	/// Names the application setting a property is read from, and the value it has when that
	/// setting is missing.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class ConfigurationSettingAttribute : Attribute
	{
		public string? AppSetting { get; set; }

		public object? DefaultValue { get; set; }
	}
}

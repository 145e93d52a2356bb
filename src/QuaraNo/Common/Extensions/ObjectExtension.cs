namespace QuaraNo.Common.Extensions
{
	public static class ObjectExtension
	{

		/// <summary>
		/// The value as text; null stays null.
		/// </summary>
		public static string? AsString(this object? value)
			=> value?.ToString();

	}
}

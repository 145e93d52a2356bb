namespace QuaraNo.Orm
{
	/// <summary>
	/// Marks a condition value that is not a plain constant, such as an expression or a field
	/// reference.
	/// </summary>
	public interface iConditionValue
	{
	}
}

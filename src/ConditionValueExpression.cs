/*
 * Wraps an expression string used as a condition value; it stays an empty string when none is
 * given.
 */
namespace QuaraNo.Orm
{
	
	public class ConditionValueExpression : iConditionValue
	{
		private string? _value = "";

		public ConditionValueExpression() { }

		public ConditionValueExpression(string expression)
		{
			_value = expression;
		}


		public string? ValueExpression => _value;
	}
}

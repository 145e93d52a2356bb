/*
 * Exposes the array of values carried by an SQL expression.
 */
namespace QuaraNo.Orm
{
    public interface ISqlExpressionValue
    {
        object[] Values { get; }
    }
}

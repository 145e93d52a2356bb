/*
 * Lists the comparison operators a join condition can use.
 */
namespace QuaraNo.Orm
{
    public enum eJoinCondition
    {
        Equal,
        NotEqual,
        RegEx,
        NotRegEx
    }
}

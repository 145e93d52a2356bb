using System;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Base class for the different joins
    /// </summary>
    public interface IQueryJoin
    {
        /// <summary>
        /// Kind of join this object describes.
        /// </summary>
        JoinType Type { get; }

        /// <summary>
        /// Gives back a separate join object.
        /// </summary>
        IQueryJoin Clone();
    }

    /// <summary>
    /// A join to a table, restricted by a condition.
    /// </summary>
    public interface IQueryConditionJoin : IQueryJoin
    {
        /// <summary>
        /// Table that is joined.
        /// </summary>
        iMetaDataTable Table { get; }

        /// <summary>
        /// Condition the join uses.
        /// </summary>
        ICondition Condition { get; }
    }

}

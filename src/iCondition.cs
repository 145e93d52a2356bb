using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    /// <summary>
    /// 
    /// Conditions are used to restrict queries
    /// 
    /// For this purpose the iCondition Interface class is used in various implementations
    /// 
    /// </summary>
    public interface ICondition
    {
        /// <summary>
        /// Tells how this condition is chained to the one before it.
        /// </summary>
        public WhereCondition Where { get; set; }

        /// <summary>
        /// Field the condition is tested on.
        /// </summary>
        public iMetaDataField MetaDataField { get; }

        /// <summary>
        /// Gets the condiction type
        /// </summary>
        public ConditionType ConditionType { get; }

        /// <summary>
        /// Condition value
        /// </summary>
        public Object Value { get; }

        /// <summary>
        /// Indicates if the condition is valid
        /// </summary>
        /// <returns>Validity</returns>
        public bool ConditionNeedsAdditionalValue();

        /// <summary>
        /// Indicates if the condition needs an additional value not for the requested condition not for the current!
        /// </summary>
        public bool ConditionNeedsAdditionalValue(ConditionType condition);

        /// <summary>
        /// Gives back a separate condition, so a copied query can be changed on its own.
        /// </summary>
        public ICondition Clone();
        
    }

}

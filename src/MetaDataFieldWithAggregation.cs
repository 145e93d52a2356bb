/*
 * Wraps a field with an aggregation and an optional condition. Both copies share the same wrapped
 * field and condition objects. Copy keeps the alias, while Copy(NewName) stores the new name as
 * the alias and leaves the wrapped field's Name unchanged.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    public class MetaDataFieldWithAggregation : MetaDataFieldContainer
    {
        public FieldAggregation Aggregation { get; set; }
        public ICondition? Condition { get; set; }

        public override iMetaDataField Copy()
        {
            return new MetaDataFieldWithAggregation()
            {
                Field = Field,
                Aggregation = Aggregation,
                Alias = this.Alias,
                Condition = this.Condition
            };
        }

        public override iMetaDataField Copy(string NewName)
        {
            return new MetaDataFieldWithAggregation()
            {
                Field = Field,
                Aggregation = Aggregation,
                Condition = this.Condition,
                Alias = NewName
            };
        }
    }
}

/*
 * Wraps a field with a conversion. Copies share the wrapped field. Copy keeps the alias, and
 * Copy(NewName) puts the new name into Alias rather than renaming the wrapped field.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    public class MetaDataFieldWithConversion : MetaDataFieldContainer
    {
        public FieldConversion Conversion { get; set; }
        public override iMetaDataField Copy()
        {
            return new MetaDataFieldWithConversion()
            {
                Field = Field,
                Conversion = Conversion,
                Alias = this.Alias,
            };
        }

        public override iMetaDataField Copy(string NewName)
        {
            return new MetaDataFieldWithConversion()
            {
                Field = Field,
                Conversion = Conversion,
                Alias = NewName
            };
        }
    }
}

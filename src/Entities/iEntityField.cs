/*
 * Defines aggregation and conversion options for fields. The iEntityField interface exposes an
 * entity field's metadata field, type, maximum length, nullability and name, and Aggregation
 * returns an aggregated variant of that field.
 */
using QuaraNo.Common;

namespace QuaraNo.Orm.Entities
{
    // ------------------------------------------------------------------------

    public enum FieldAggregation
    {
        Sum,
        Count,
        GroupConcat,
        Min,
        Max,
        Distinct,
        DistinctCount,
        Year
    }

    public enum FieldConversion
    {
        Date,
        IsNull,
        IsNotNull
    }
    /// <summary>
    /// A class wich represents an table base field 
    /// </summary>
    public interface iEntityField
    {
        iMetaDataField Field { get;  }


        ulong MaxLength { get; }
        Type FieldType { get;  }
        bool NullAllowed { get; }

        string Name { get; }

        iMetaDataField Aggregation(FieldAggregation aggregation);
    }

}

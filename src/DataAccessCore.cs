/*
 * Declares the shared enumerations and two small interfaces used to describe queries. They cover
 * join kinds, condition operators, sort direction, how conditions are combined, index kinds and
 * command timeout choices. DataAccessSelect exposes the selected fields keyed by string, and
 * iMetaDataAliasField is a field that refers to another field through AliasedField.
 */
using System;
using System.Collections.Generic;

using QuaraNo.Common;
using QuaraNo.Orm.Entities;

//-----------------------------------------------------------------------------

namespace QuaraNo.Orm
{
    public enum JoinType
    {
        Inner,
        Left,
        Right,
    }

    public enum ConditionType
    {
        None,
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Smaller,
        SmallerOrEqual,
        In,
        NotIn,
        Null,
        NotNull,
        Like,
        RegEx,
        NotRegEx,
        IsTrue,
        IsFalse
    }

    public enum OrderByDirection
    {
        Asc,
        Desc,
    }

    public enum WhereCondition
    {
        And,
        Or
    }

    public enum eMetaDataIndexType
    {
        [EnumDefaultValue()]
        Index,
        Primary,
        Unique,
        Fulltext
    }

    public enum QueryCommandTimeout
    {
        /// <summary>
        /// Values start at 1, so a default-initialized QueryCommandTimeout (0) matches neither
        /// named member.
        /// </summary>
        Default = 1,
        Long = 2,
    }

    public interface DataAccessSelect
    {

        /// <summary>
        /// Collection of fields selected
        /// </summary>
        System.Collections.Generic.Dictionary<string, iMetaDataField> SelectedFields { get; }
    }

    public interface iMetaDataAliasField : iMetaDataField
    {
        iMetaDataField AliasedField { get; }
    }

}

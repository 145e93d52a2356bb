/*
 * Builds an expression field as an ordered list of steps. Each builder method appends one step
 * object holding its arguments and returns the same expression, so calls chain. For example, new
 * SqlExpression().IfNull(a, b).Concat(c) gives two steps: IfNull with {a, b}, then Concat with
 * {c}. Steps only record arguments, the metadata properties keep their default values, and Equal
 * returns false for any field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace QuaraNo.Orm
{
    public abstract class SqlExpressionValueBase : ISqlExpressionValue
    {
        /// <summary>
        /// Arguments of a step; null for steps without arguments, such as Now.
        /// </summary>
        public object[]? Values { get; set; }
    }
    public partial class SqlExpression : iMetaDataField
    {
        /// <summary>
        /// readonly fixes the list instance, but steps are still added to it in call order.
        /// </summary>
        public readonly List<ISqlExpressionValue> Items = new List<ISqlExpressionValue>();

        public SqlExpression()
        {

        }

        public SqlExpression IfNull(params object[] values)
        {
            Items.Add(new SqlExpressionIfNull(values));
            return this;
        }

        public SqlExpression Concat(params object[] values)
        {
            Items.Add(new SqlExpressionConcat(values));
            return this;
        }

        public bool         IsDirty { get; }
        public SqlExpression Add(object value)
        {
            Items.Add(new SqlExpressionAddValue(value));
            return this;
        }
        public class SqlExpressionIfNull : SqlExpressionValueBase
        {
            public SqlExpressionIfNull(object[] values)
            {
                Values = values;
            }
        }

        public class SqlExpressionConcat : SqlExpressionValueBase
        {
            public SqlExpressionConcat(object[] values)
            {
                Values = values;
            }
        }

        public class SqlExpressionAddValue : SqlExpressionValueBase
        {
            public SqlExpressionAddValue(object values)
            {
                // A single value is wrapped in a one-element array so every step exposes its
                // arguments the same way.
                Values = new [] { values };
            }
        }

        public SqlExpression Now()
        {
            Items.Add(new SqlExpressionNow());
            return this;
        }

        public class SqlExpressionNow : SqlExpressionValueBase
        {
            public SqlExpressionNow()
            {
                Values = null;
            }
        }

        public ulong Length { get; set; }
        public string Name { get; }
        public string StrongName { get; }
        public bool IsEnum { get; }
        public bool NotNull { get; }

        public bool Automatically { get; }
        public bool PrimaryKey { get; }
        public EnumContainer? EnumContainer { get; }
        public Type FieldType { get; }
        public iMetaDataTable Parent { get; set; }

        public bool     IsIComparable { get; }

        public virtual Func<object>? GetDefault { get;  }

        /// <summary>
        /// An expression has no name of its own, so both copies only take over the steps.
        /// </summary>
        public iMetaDataField Copy()
        {
            var copy = new SqlExpression();
            // The new list holds the same step objects, so a step changed through one expression
            // is seen by the other.
            copy.Items.AddRange(Items);
            return copy;
        }

        public iMetaDataField Copy(string NewName)
        {
            return Copy();
        }

        public bool Equal(iMetaDataField imdf)
        {
            return false;
        }
    }
}

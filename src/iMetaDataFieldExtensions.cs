/*
 * Maps a metadata field's type to the CLR type that can hold its values when nulls are allowed.
 */
using System;
using QuaraNo.Common;

namespace QuaraNo.Orm
{
    public static class iMetaDataFieldExtensions
    {
        public static Type GetRealType(this iMetaDataField field)
        {
            Type t = field.FieldType;
            if (!field.NotNull)
            {
                TypeCode tc = Type.GetTypeCode(t);
                // TypeCodes above Object cover primitive-like types such as Int32, Boolean,
                // Decimal and DateTime, and enums through their underlying type. String is
                // excluded because it already allows null. Example: an int field with NotNull
                // false yields int?, while a Guid field (TypeCode.Object) stays Guid.
                if (tc > TypeCode.Object
                    && tc != TypeCode.String
                    )
                {
                    return typeof(Nullable<>).MakeGenericType(t);
                }
            }
            return t;
        }

        public static Type GetNullableType(this iMetaDataField field)
        {
            Type t = field.FieldType;
            // Unlike GetRealType this ignores NotNull, and a type that IsNullable reports as
            // nullable is returned as is.
            if (t.IsNullable())
            {
                //Is already nullable
                return t;
            }
            TypeCode tc = Type.GetTypeCode(t);
            if (tc > TypeCode.Object
                && tc != TypeCode.String
                )
            {
                return typeof(Nullable<>).MakeGenericType(t);
            }
            return t;

        }
    }
}

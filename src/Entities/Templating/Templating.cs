/*
 * Static helpers that turn field metadata into C# source text. CreatePropertyName builds property
 * names from field names, and the attribute-string helpers hand their work to EntityField.
 * NormalizeFieldType maps a field's CLR type and nullability to a C# type name. The two
 * single-argument NormalizeFieldType overloads pass their values to the three-argument overload,
 * which does the mapping.
 */
using QuaraNo.Common;
using QuaraNo.Common.Convert;

namespace QuaraNo.Orm.Entities.Templating
{
    public class Templating
    {
        /// <summary>
        /// The private constructor prevents instances, since every member is static.
        /// </summary>
        private Templating() { }
        //---------------------------------------------------------------------

        #region public static functions
        //---------------------------------------------------------------------


        public static string CreatePropertyName(string name)
        {
            // Keeps letters and digits, applies CamelCase, then strips any remaining spaces.
            return name.LettersDigitsOnly().CamelCase().Replace(" ","");
        }

        public static string EntityAttributeString(EntityField entityField)
        {
            return entityField.EntityAttributeString();
        }
        public static string EntityAttributeString(EntityField entityField, string forceTypeString, string lengthConstant)
        {
           return entityField.EntityAttributeString(forceTypeString, lengthConstant);
        }

        public static string EntityFieldIndexAttributeString(EntityField entityField)
        {
            return entityField.EntityFieldIndexAttributeString();
        }

        public static string NormalizeFieldType(EntityField entityField)
        {
            return NormalizeFieldType(entityField.FieldType, entityField.NullAllowed);
        }

        public static string NormalizeFieldType(iMetaDataField field)
        {
            // iMetaDataField stores NotNull, so nullability is its negation; this always passes a
            // non-null flag, so the type's own nullability is never consulted.
            return NormalizeFieldType(field.FieldType, !field.NotNull);
        }

        public static string NormalizeFieldType(Type fieldType, bool? nullAllowed)
        {
            Type ot = fieldType.NormalizeFieldType();

            // A null nullAllowed falls back to fieldType.IsNullable() on the type before
            // normalization; an explicit value wins, e.g. false with int gives "int".
            bool null_allowed = nullAllowed ?? fieldType.IsNullable();

            // Enums are checked before the switch because Type.GetTypeCode of an enum returns its
            // underlying integer code; here the enum's own name is used instead.
            if (ot.IsEnum)
            {
                return ot.Name + (null_allowed ? "?" : string.Empty);
            }

            switch (Type.GetTypeCode(ot))
            {
                case TypeCode.Boolean:
                    return "bool" + (null_allowed ? "?" : string.Empty);
                case TypeCode.Byte:
                    return "byte" + (null_allowed ? "?" : string.Empty);
                case TypeCode.Char:
                    return "char" + (null_allowed ? "?" : string.Empty);
                case TypeCode.Decimal:
                    return "decimal" + (null_allowed ? "?" : string.Empty);
                // float and double both become "double".
                case TypeCode.Single:
                case TypeCode.Double:
                    return "double" + (null_allowed ? "?" : string.Empty);
                case TypeCode.Int32:
                    return "int" + (null_allowed ? "?" : string.Empty);
                case TypeCode.String:
                    // No "?" suffix is added for string, whatever null_allowed says.
                    return "string";
                case TypeCode.UInt32:
                    return "uint" + (null_allowed ? "?" : string.Empty);
                case TypeCode.DateTime:
                    return "DateTime" + (null_allowed ? "?" : string.Empty);
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // These use the CLR type name, e.g. Int64 with nulls allowed gives "Int64?".
                    return ot.Name + (null_allowed ? "?" : string.Empty);
                // Any unlisted type code, including Empty, Object, DBNull and others,
                // throws NotImplementedException, so the caller has to normalize such types away
                // first.
                case TypeCode.Empty:
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion
    }
}

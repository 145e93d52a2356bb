/*
 * Produces C# attribute and type text for an entity field from its metadata and the indexes of its
 * parent table: index attributes, the property type name and an EntityFieldDescription attribute.
 */
using System.Text;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.MetaData;

namespace QuaraNo.Orm.Entities.Templating;

public static class EntityFieldExtension
{
    public static string EntityFieldIndexAttributeString(this EntityField entityField)
    {
        StringBuilder sbIndex = new();
        
        // The parent is cast to MetaDataTable to reach Indexes. Only an index whose first column
        // is this field emits an attribute, so a composite index appears once, on its leading
        // field; the index named PRIMARY is skipped.
        foreach(MetaDataIndex imdi in (entityField.Field.Parent as MetaDataTable).Indexes)
        {
            if (imdi.Name == "PRIMARY" || imdi[0] != entityField.Field)
                continue; 
            
            sbIndex.AppendFormat("[EntityFieldIndex(Name=\"{0}\"",imdi.Name);
            switch(imdi.Type)
            {
                case eMetaDataIndexType.Unique: sbIndex.Append(", Unique = true"); break;
                case eMetaDataIndexType.Fulltext: sbIndex.Append(", FullTextIndex = true"); break;
            }
            
            // For a multi-column index, the fields after the first go into AdditionalFields: count
            // skips the leading field and comma separates the rest. An index on (A, B, C), read
            // from A, gives AdditionalFields = new string[] { "B", "C" }.
            if(imdi.Count > 1)
            {
                sbIndex.Append(", AdditionalFields = new string[] { ");
                int count = 0;
                int comma = 0;
                foreach(iMetaDataField imdf in imdi.List)
                {
                    if(count++ > 0)
                    {
                        if(comma++ > 0)
                            sbIndex.Append(", ");
                        sbIndex.AppendFormat("\"{0}\"", imdf.Name);
                    }
                }
                sbIndex.Append(" }");
            }

            sbIndex.Append(")]");
        }
        return sbIndex.ToString();
    }

    public static string EntityFieldTypeString(this EntityField entityField)
    {
        string strType;
        iMetaDataField imdf = entityField.Field;
        // Enums use their full type name from ToString, with "?" added when the column allows
        // nulls.
        if (imdf.FieldType.IsEnum)
        {
            strType = imdf.FieldType.ToString() + (imdf.NotNull ? "" : "?");
        }
        else
        {
            // Known primitives map to C# keywords or short names, made nullable when NotNull is
            // false; Char and String both become string with no "?". Other types fall back to the
            // full name, so a Guid column gives System.Guid with no nullable mark.
            switch (Type.GetTypeCode(imdf.FieldType))
            {
                case TypeCode.Char:
                case TypeCode.String:
                    strType = "string";
                    break;
                case TypeCode.Boolean:
                    strType = !imdf.NotNull ? "bool?" : "bool";
                    break;
                case TypeCode.Int32:
                    strType = !imdf.NotNull ? "int?" : "int";
                    break;
                case TypeCode.Int16:
                    strType = !imdf.NotNull ? "Int16?" : "Int16";
                    break;
                case TypeCode.Int64:
                    strType = !imdf.NotNull ? "Int64?" : "Int64";
                    break;
                case TypeCode.UInt32:
                    strType = !imdf.NotNull ? "uint?" : "uint";
                    break;
                case TypeCode.UInt16:
                    strType = !imdf.NotNull ? "UInt16?" : "UInt16";
                    break;
                case TypeCode.UInt64:
                    strType = !imdf.NotNull ? "UInt64?" : "UInt64";
                    break;
                case TypeCode.Decimal:
                    strType = !imdf.NotNull ? "decimal?" : "decimal";
                    break;
                case TypeCode.Double:
                    strType = !imdf.NotNull ? "double?" : "double";
                    break;
                case TypeCode.DateTime:
                    strType = !imdf.NotNull ? "DateTime?" : "DateTime";
                    break;
                default:
                    strType = imdf.FieldType.ToString();
                    break;
            }
        }
        
        return strType;
    }

    public static string NormalizeFieldType(this EntityField entityField)
    => Templating.NormalizeFieldType(entityField);

    public static string NormalizeFieldType(this iMetaDataField field)
    => Templating.NormalizeFieldType(field);

    public static string EntityAttributeString(this EntityField entityField)
    => EntityAttributeString(entityField, null, null);

    public static string EntityAttributeString(this EntityField entityField, string? forceType, string? lengthConstant)
    {
        iMetaDataField imdf = entityField.Field;

        StringBuilder sb = new StringBuilder();
        sb.Append("[EntityFieldDescription(");
        
        sb.AppendFormat("Name=\"{0}\"",imdf.Name);

        // Reference comparison with the parent's primary key field marks this field as the key.
        if(imdf == entityField.Field.Parent.PrimaryKey)
            sb.Append(", PrimaryKey=true");

        if(imdf.FieldType.IsEnum)
        {
            // For enums, forceType is used only when non-empty; otherwise the metadata's
            // normalized type name is written.
            sb.AppendFormat(", FieldType=typeof({0})", !string.IsNullOrEmpty(forceType)?forceType : imdf.NormalizeFieldType());
        }
        else
        {
            // Non-enum fields use forceType whenever it is not null, even when it is an empty
            // string.
            if(forceType == null)
                forceType = entityField.NormalizeFieldType();
            sb.AppendFormat(", FieldType=typeof({0})", forceType);
        
            switch (Type.GetTypeCode(imdf.FieldType))
            {
                case TypeCode.Char:
                case TypeCode.String:
                    // Length is written only for string and char columns; a non-empty
                    // lengthConstant replaces the numeric length with its own text.
                    sb.AppendFormat(", Length={0}",string.IsNullOrEmpty(lengthConstant) ? imdf.Length.ToString() : lengthConstant);
                    break;
            }
        }

        if(imdf.NotNull)
            sb.Append(", Null=false");
        if(imdf.Automatically)
            sb.Append(", AutoGenerated=true");
        
        sb.Append(")]");
        return sb.ToString();
    }
}

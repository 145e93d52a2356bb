using System.Text;
using QuaraNo.Orm.MetaData;

namespace QuaraNo.Orm.Entities;
public static class IEntityExtensions
{
    #region NormalizeResponse
    /// <summary>
    /// A MaxLength of zero or less means no length limit.
    /// </summary>
    public static string NormalizeResponse(this string text, iEntityField field) 
    => (int)field.MaxLength <= 0 ? System.StringExtension.NormalizeResponse(text) : System.StringExtension.NormalizeResponse(text, (int)field.MaxLength);

    public static string NormalizeResponse(this string text, iEntityField field, bool keepWhiteSpaces)
    => System.StringExtension.NormalizeResponse(text, (int)field.MaxLength <= 0 ? -1 : (int)field.MaxLength, keepWhiteSpaces, true);

    public static string NormalizeResponse(this string text, iEntityField field, bool keepWhiteSpaces, bool useSurrogatePair)
    => System.StringExtension.NormalizeResponse(text, (int)field.MaxLength <= 0 ? -1 : (int)field.MaxLength, keepWhiteSpaces, useSurrogatePair);

    public static object? NormalizeValue<T>(this iEntityField entityField, T newValue) => Type.GetTypeCode(typeof(T)) switch {
        TypeCode.String => (newValue as string)?.NormalizeResponse(entityField),
        _ => newValue
    };
    #endregion NormalizeResponse

    #region SetValue
    /// <summary>
    /// 
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="entityField"></param>
    /// <param name="value"></param>
    /// <returns>
    /// False if value is the same as previous value. Or if something went wrong while setting value
    /// </returns>
    public static bool SetValue<T>(this iEntity entity, EntityField entityField, T value)
    {
        // Normalization keys on T, so a string is trimmed to the field length.
        object? normalizedValue = NormalizeValue(entityField, value);
        return entity.SetValue(entityField.Field, normalizedValue);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="entityField"></param>
    /// <param name="value"></param>
    /// <returns>
    /// False if value is the same as previous value. Or if something went wrong while setting value
    /// </returns>
    public static bool SetValue<T>(this iEntity entity, EntityField entityField, T value, Action<T>? action)
    {
        object? normalizedValue = NormalizeValue(entityField, value);
        if(!entity.SetValue(entityField.Field,normalizedValue))
            return false;

        action?.Invoke(value);
        return true;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="entityField"></param>
    /// <param name="normalizedValue"></param>
    /// <param name="stateOld"></param>
    /// <param name="stateNew"></param>
    /// <returns>
    /// False if value is the same as previous value. Or if something went wrong while setting value
    /// </returns>
    public static bool SetValue<T>(this iEntity entity, iEntityField entityField, T value, Dictionary<string,object?> stateOld, Dictionary<string,object?> stateNew)
    {
        object? old = entity[entityField.Field];
        object? normalizedValue = NormalizeValue(entityField, value);
        // Reference comparison: equal boxed values in different boxes still count as a change.
        if(old == null && normalizedValue == null)
            return false;
        if(old == normalizedValue)
            return false;
        
        if(!entity.SetValue(entityField.Field, normalizedValue))
            return false;

        // Add throws if the field name is already in either state dictionary.
        stateOld.Add(entityField.Field.Name, old);
        stateNew.Add(entityField.Field.Name, normalizedValue);
        return true;
    }
    #endregion SetValue

    #region Max
    /// <summary>
    /// Removes control characters, collapses runs of whitespace to one space, drops leading and
    /// trailing whitespace, and cuts at MaxLength when it is positive. Example: "a\t\tb " with max
    /// 2 gives "a ".
    /// </summary>
    public static string? MaxAndNormalize(this string? strVal, iEntityField field)
    {
        if(string.IsNullOrEmpty(strVal))
            return strVal;
        
        StringBuilder sb = new();
        bool whiteSpace = false;
        int max = (int)field.MaxLength;
        foreach(char chr in strVal)
        {
            // Tab is a control character, so it is skipped below; this flag is what still turns it
            // into a separating space.
            if(chr == '\t')
                whiteSpace = true;

            if(char.IsControl(chr))
                continue; // Not supported in browser anyway, so just remove char

            if(char.IsWhiteSpace(chr))
            {
                whiteSpace = true;
                continue;
            }
                
            if(whiteSpace && sb.Length > 0)
            {
                sb.Append(' ');
            }
            whiteSpace = false;

            sb.Append(chr);

            if(max > 0 && sb.Length >= max)
                return sb.ToString(0, max);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Empty or null input always returns an empty string, never null.
    /// </summary>
    public static string? Max(this string? strVal, iEntityField entityField)
    {
        if(string.IsNullOrEmpty(strVal))
            return string.Empty;

        if (entityField.FieldType == typeof(string))
            return strVal.Max((int)entityField.MaxLength);
        return strVal;
    }

    /// <summary>
    /// Collapses whitespace like MaxAndNormalize but never exceeds MaxLength, counting the pending
    /// space. Example: "ab  cd" with max 4 gives "ab c".
    /// </summary>
    public static string? Slim(this string? txt, iEntityField entityField, bool nullOnEmpty) 
    {
        if(string.IsNullOrEmpty(txt))
            return nullOnEmpty ? null : string.Empty;

        int maxLen = (int)entityField.MaxLength;
        
        StringBuilder sb = new StringBuilder();
        bool space = false;
        for(int i = 0; i < txt.Length; i++)
        {   
            if(char.IsWhiteSpace(txt[i]))
            {
                space = true;
                continue;
            }

            // With MaxLength zero or less this breaks on the first non-space character, so the
            // result is empty.
            if((sb.Length + (1 + (space && sb.Length > 0 ? 1 : 0))) > maxLen)
                break;
            
            if(space && sb.Length > 0)
                sb.Append(' ');
            space = false;
            sb.Append(txt[i]);
        }
        return sb.Length == 0 && nullOnEmpty ? null:sb.ToString();
    }

    /// <summary>
    /// Limits the size of the string and truncates strings if too long
    /// </summary>
    /// <remarks>
    /// Does not perform whitespace operation that Max() performs
    /// </remarks>
    /// <param name="strVal"></param>
    /// <param name="entityField"></param>
    /// <returns>
    /// String<= fields.MaxLength. Same string instance if within legal limits
    /// </returns>
    public static string? LimitLength(this string? strVal, iEntityField entityField)
    {
        if(string.IsNullOrEmpty(strVal))
            return strVal;

        if (entityField.FieldType == typeof(string))
            return strVal.Max((int)entityField.MaxLength);
        return strVal;
    }
    #endregion Max

    #region AsNew    
    private static Dictionary<iMetaDataField,object?> GetValues<E>( this E entity)
        where E: iEntity, new()
    {
        Dictionary<iMetaDataField,object?> ret = new Dictionary<iMetaDataField, object?>();
        foreach(FieldValue fieldValue in entity.GetFieldValueCollection())
            ret.Add(fieldValue.MetaData, fieldValue.Value);
        return ret;
    }

    /// <summary>
    /// Copies all field values except the primary key into a new entity, so saving it inserts a new
    /// row.
    /// </summary>
    public static TE AsNew<TE>( this TE entity)
        where TE: iEntity, new()
    {
        var values = entity.GetValues();
        
        // Remove Old PrimaryKey Field
        MetaDataField pkField = entity.MetaDataTable.PrimaryKey;
        if(values.ContainsKey(pkField))
            values.Remove(pkField);
        
        
        TE copy = new TE();
        copy.SetValues(values);
        return copy;
    }
    #endregion AsNew
}

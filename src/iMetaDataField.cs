using System;

using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Marked obsolete; default values are obtained through GetDefault on the field instead.
    /// </summary>
    [Obsolete]
    public interface iMetaDataFieldDefValue
    {
        /// <summary>
        /// Default value held as text.
        /// </summary>
        string DefaultValue
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Implementation Field for field based value and funtions
    /// </summary>
    public interface iMetaDataFieldValueFunction
    {
        /// <summary>
        /// Turns the given value into a new value.
        /// </summary>
        public object Function(object value);
    }
    /// <summary>
    /// Describes one column: its name, type, length, nullability and key flags.
    /// </summary>
    public interface iMetaDataField
    {

        /// <summary>
        /// Maximmum length of the field in bytes
        /// String length is an character length
        /// </summary>
        ulong Length { get; set; }

        /// <summary>
        /// Column name without table or database.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Full Field name with Table and database
        /// </summary>
        string StrongName { get; }

        /// <summary>
        /// True when the field stores an enum value.
        /// </summary>
        bool IsEnum { get; }

        /// <summary>
        /// Indicates a Not Null field
        /// </summary>
        bool NotNull { get; }

        /// <summary>
        /// Indicates if the field was changes since last fetch/save
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Compares this field's definition with another field.
        /// </summary>
        bool Equal(iMetaDataField imdf);

        /// <summary>
        /// Indicated a field with the database "auto" declaration
        /// </summary>
        bool Automatically { get; }

        /// <summary>
        /// Primary Key field
        /// </summary>
        bool PrimaryKey { get; }

        /// <summary>
        /// Enum details, for use when IsEnum is true.
        /// </summary>
        public EnumContainer EnumContainer { get; }

        /// <summary>
        /// System Base type of the specific field
        /// </summary>
        Type FieldType { get; }

        /// <summary>
        /// Table the field belongs to; settable, so a copied field can be attached to another
        /// table.
        /// </summary>
        iMetaDataTable Parent { get; set; }

        /// <summary>
        /// Copies the field.
        /// </summary>
        iMetaDataField Copy();
        /// <summary>
        /// Copies the field under a new name, for example for an alias.
        /// </summary>
        iMetaDataField Copy(string NewName);

        /// <summary>
        /// True when values of this field type can be ordered.
        /// </summary>
        bool IsIComparable { get; }

        /// <summary>
        /// Returns the field value or its default if undefined
        /// </summary>
        /// <returns>Field Value</returns>
        Func<object> GetDefault { get; }
    }
}

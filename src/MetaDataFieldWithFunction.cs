/*
 * Wraps a field together with a value function, forwarding all metadata to the wrapped field and
 * applying the function to values passed through Function. The name is optional: without one, Name
 * and StrongName fall back to the wrapped field's names.
 */
using System;

namespace QuaraNo.Orm
{
    public class MetaDataFieldWithFunction : iMetaDataField, iMetaDataFieldValueFunction, iMetaDataAliasField
    {
        private string _name;
        private iMetaDataField _field;
        private iMetaDataFieldValueFunction _function;
        private iMetaDataTable _parent;

        public MetaDataFieldWithFunction()
        {
        }

        public MetaDataFieldWithFunction(string name, iMetaDataField field, iMetaDataFieldValueFunction Function)
        {
            _name = name;
            _field = field;
            // Reads field.Parent, so field must not be null.
            _parent = field.Parent;
            _function = Function;
        }

        public object Function(object value)
        {
            // With no function the value passes through unchanged.
            return _function == null ? value : _function.Function(value);
        }

        public iMetaDataField Copy()
        {
            // Copies share the wrapped field and function; Parent is read from the field again
            // rather than from this instance.
            return new MetaDataFieldWithFunction(_name, _field, _function);
        }

        public iMetaDataField Copy(string NewName)
        {
            return new MetaDataFieldWithFunction(NewName, _field, _function);
        }

        /// <summary>
        /// A null name, including one passed to Copy(string), falls back to the field's name, so
        /// the wrapped field is required.
        /// </summary>
        public string Name => _name ?? _field.Name;

        public bool IsDirty { get; }
        public string StrongName => _name ?? _field.StrongName;

        public iMetaDataField AliasedField => _field;

        public iMetaDataTable Parent
        {
            get => _parent;
            set => _parent = value;
        }

        public bool IsEnum => _field.IsEnum;
        public bool NotNull => _field.NotNull;

        public Type FieldType {
            get => _field.FieldType;
            set { }
        }

        public bool IsIComparable => _field.IsIComparable;
        public EnumContainer EnumContainer => _field.EnumContainer;
        public bool Automatically => _field.Automatically;
        public bool PrimaryKey => _field.PrimaryKey;

        public ulong Length {
            get => _field.Length;
            set { }
        }

        public bool Equal(iMetaDataField imdf)
        {
            return false;
        }

        /// <summary>
        /// Never assigned here, so it is null unless overridden; it does not forward to the wrapped
        /// field.
        /// </summary>
        public virtual Func<object> GetDefault { get; }
    }
}

/*
 * Represents a named column whose value comes from a condition rather than a table column,
 * reporting fixed metadata for it: string type, ulong.MaxValue length, no parent, and false for
 * every key, enum and comparison flag.
 */
using System;

namespace QuaraNo.Orm
{
    public class MetaDataFieldConditionAlias : iMetaDataField
    {
        private ICondition _condition;
        private string _name = string.Empty;

        public MetaDataFieldConditionAlias()
        {
        }

        public MetaDataFieldConditionAlias(string alias, ICondition condition)
        {
            // The alias is stored as given, so unlike MetaDataFieldAlias a null alias stays null.
            _name = alias;
            _condition = condition;
        }

        public iMetaDataField Copy()
        {
            // Copies share the same condition object.
            return new MetaDataFieldConditionAlias(_name, _condition);
        }

        public iMetaDataField Copy(string NewName)
        {
            return new MetaDataFieldConditionAlias(NewName, _condition);
        }

        public string Name => _name;

        public bool IsDirty { get; }

        public string StrongName => _name;
        public ICondition Condition => _condition;
        public iMetaDataTable Parent {
            get => null;
            set { }
        }
        
        public bool IsEnum => false;
        public bool NotNull => false;

        public Type FieldType
        {
            get => typeof(string);
            set { }
        }
        public bool IsIComparable => false;
        public EnumContainer EnumContainer => null;
        public bool Automatically => false;
        public bool PrimaryKey => false;

        public ulong Length {
            get => ulong.MaxValue;
            set { }
        }

        public bool Equal(iMetaDataField imdf)
        {
            return false;
        }

        /// <summary>
        /// Never assigned here, so it returns null unless a subclass overrides it.
        /// </summary>
        public virtual Func<object> GetDefault { get; }
    }
}

/*
 * Wraps another metadata field, forwards almost all of its metadata to it and adds an Alias. Field
 * must be set before any forwarding member is read. Name still returns the wrapped field's name,
 * not the alias. The setters for Length and Parent discard their values, Equal returns false, and
 * subclasses decide how to copy.
 */
using System;

namespace QuaraNo.Orm
{
    public abstract partial class MetaDataFieldContainer : iMetaDataField
    {
        public iMetaDataField Field { get; set; }
        public string Alias { get; set; }

        public bool IsDirty { get; }

        public ulong Length { get => Field.Length; set { } }
        public string Name => Field.Name;
        public string StrongName => Field.StrongName;
        public bool IsEnum => Field.IsEnum;
        public bool NotNull => Field.NotNull;

        public bool Equal(iMetaDataField imdf)
        {
            return false;
        }

        public bool Automatically => Field.Automatically;
        public bool PrimaryKey => Field.PrimaryKey;
        public EnumContainer? EnumContainer => Field.EnumContainer;
        public Type FieldType => Field.FieldType;
        public iMetaDataTable Parent { get => Field.Parent; set { } }
        public bool IsIComparable
        {
            get
            {
                return Field.IsIComparable;
            }
        }

        public virtual Func<object>? GetDefault { get; set; } 

        public abstract iMetaDataField Copy();
        public abstract iMetaDataField Copy(string NewName);
    }
}

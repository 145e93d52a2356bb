/*
 * Defines a property attribute with Unique, Ignore and EnumerableType settings. The derived ignore
 * attribute differs only in that Ignore starts as true, so marking a property with it alone sets
 * the flag without any argument.
 */
using System;

namespace QuaraNo.Orm.Entities
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class IgnoreEntityProjectorAttribute : EntityProjectorAttribute
    {
        public override bool Ignore { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class EntityProjectorAttribute : Attribute
    {
        public EntityProjectorAttribute()
        {
        }

        public EntityProjectorAttribute(bool unique)
        {
            Unique = unique;
        }

        public virtual bool Unique { get; set; }
        public virtual bool Ignore { get; set; }
        public virtual Type EnumerableType { get; set; }
    }
}

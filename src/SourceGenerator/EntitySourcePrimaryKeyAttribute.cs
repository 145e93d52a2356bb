/*
 * Another attribute that can only go on properties and carries no data beyond its presence.
 */
using System;

namespace QuaraNo.Orm.SourceGenerator
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EntitySourcePrimaryKeyAttribute : Attribute
    {
       public EntitySourcePrimaryKeyAttribute()
         {
         }
    }
}

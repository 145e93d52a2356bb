/*
 * Attribute that can only go on properties and carries no data beyond its presence.
 */
using System;

namespace QuaraNo.Orm.SourceGenerator
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EntitySourceIndexAttribute : Attribute
    {
       public EntitySourceIndexAttribute()
         {
         }
    }
}

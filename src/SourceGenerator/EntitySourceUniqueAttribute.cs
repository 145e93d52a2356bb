/*
 * Attribute that can only go on properties; like the other markers, it holds no data.
 */
using System;

namespace QuaraNo.Orm.SourceGenerator
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EntitySourceUniqueAttribute : Attribute
    {
       public EntitySourceUniqueAttribute()
         {
         }
    }
}

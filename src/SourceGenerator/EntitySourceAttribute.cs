/*
 * Attribute that can only go on classes, with a settable TableName that is null unless given.
 */
using System;

namespace QuaraNo.Orm.SourceGenerator
{

    [AttributeUsage(AttributeTargets.Class)]
    public class EntitySourceAttribute : Attribute
    {
        public EntitySourceAttribute()
        {
        }
         public string TableName {get;set;}
    }
}

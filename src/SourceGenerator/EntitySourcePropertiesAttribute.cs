/*
 * Attribute that can only go on properties and carries a MaxLength setting.
 */
using System;

namespace QuaraNo.Orm.SourceGenerator
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EntitySourcePropertiesAttribute : Attribute
    {
        /// <summary>
        /// Stays -1 when the attribute is applied without setting MaxLength.
        /// </summary>
        public int MaxLength {get;set;} = -1;
       public EntitySourcePropertiesAttribute()
         {
         }
       
    }
}

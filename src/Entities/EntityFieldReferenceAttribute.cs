using System;
using QuaraNo.Orm.Entities;
namespace QuaraNo.Orm.Entities;
/// <summary>
/// Class used for getting an instance of an entityfield.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public abstract class EntityFieldReferenceAttribute : Attribute {

   /// <summary>
   /// Entityfield interface containing a meta data field.
   /// </summary>
   public virtual iEntityField Field { get { return null; } }
   /// <summary>
   /// The priority of this reference.
   /// </summary>
   public virtual int Priority { get; set; }
}

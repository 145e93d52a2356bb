using System;
using System.Reflection;

using QuaraNo.Common;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm.Entities;

/// <summary>
/// Marker attribute used for assigning an entityfield to a property.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public class EntityFieldAttribute : Attribute {

   private Type indexType;

   private int fieldIndex;

   private Lazy<EntityField> lazyGetField;

   /// <summary>
   /// Create an instance on the EntityFieldAttribute.
   /// </summary>
   /// <param name="indexType">The index type (typically an enum) that will be used to look up the index type.</param>
   /// <param name="fieldIndex">The index used when looking up the field.</param>
   public EntityFieldAttribute(Type indexType, int fieldIndex) {
      // The constructor throws if the type is not an enum, so a wrong type is caught when the
      // attribute is built instead of on first access.
      if (!indexType.IsEnum) {
         throw new Exception("Type is not enum");
      }

      this.indexType = indexType;
      this.fieldIndex = fieldIndex;

      // The field is resolved on first access and thread-safe, because the describing type's
      // static fields may not be initialized yet when the attribute is built.
      lazyGetField = new Lazy<EntityField>(GetEntityField, true);
   }

   private EntityField GetEntityField() {
      // The integer is converted to the enum member first, so the lookup uses that member's name.
      return (EntityField)EntityFieldFactory.GetField((Enum)ConvertValue.ConvertTo(indexType, fieldIndex));
   }

   /// <summary>
   /// Get the entityfield associated with the parameters. Lazy loading/initialization. 
   /// </summary>
   public EntityField Field {
      get { return lazyGetField.Value; }
   }
}

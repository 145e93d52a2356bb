/*
 * Resolves an enum value to an entity field. The enum type must carry an
 * EnumEntityFieldReferenceAttribute naming a type, and on that type the property whose name equals
 * the enum member's name is read as a static property. A missing attribute or property raises a
 * plain Exception.
 */
using System;
using System.Reflection;
using QuaraNo.Orm.Entities;
namespace QuaraNo.Orm.Entities;

public class EntityFieldFactory {

   private EntityFieldFactory() {
   }

   public static iEntityField GetField(Enum fieldIndex) {

      if (!fieldIndex.GetType().IsEnum) {
         throw new Exception("Type is not an enum");
      }

      EnumEntityFieldReferenceAttribute enumReferenceAttribute;

      if ((enumReferenceAttribute = fieldIndex.GetType().GetTypeInfo().GetCustomAttribute<EnumEntityFieldReferenceAttribute>()) is null) {
         throw new Exception("Type is missing its entityfield reference attribute");
      }

      PropertyInfo propertyInfo;
      if ((propertyInfo = enumReferenceAttribute.EntityFieldType.GetProperty(fieldIndex.ToString())) == null) {
         throw new Exception("Property not found");
      }

      return (iEntityField)propertyInfo.GetValue(null, null);
   }
}

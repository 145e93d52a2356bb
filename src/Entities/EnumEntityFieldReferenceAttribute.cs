/*
 * Enum-level attribute linking an enum to a type that implements iEntityFields; the check runs in
 * the constructor, so another type throws when the attribute is read through reflection.
 */
using System;

namespace QuaraNo.Orm.Entities
{
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
	public class EnumEntityFieldReferenceAttribute : Attribute
	{
		public EnumEntityFieldReferenceAttribute(Type entityFields)
		{
			if(!entityFields.HasInterface(typeof(iEntityFields)))
			{
				throw new Exception("Type is not an iEntityFields");
			}
			this.EntityFieldType = entityFields;
		}
		public Type EntityFieldType { get; private set; }
	}
}

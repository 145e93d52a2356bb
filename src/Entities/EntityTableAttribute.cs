/*
 * Class-level attribute, at most one per class, giving an entity's table name and a read-only
 * flag.
 */
using System;

namespace QuaraNo.Orm.Entities
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class EntityTableAttribute : Attribute
	{
		public string TableName
		{
			get;
			set;
		}
		public bool Readonly
		{
			get;
			set;
		}

		public EntityTableAttribute() { }
	}
}

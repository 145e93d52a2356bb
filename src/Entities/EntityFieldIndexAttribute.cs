/*
 * Attribute that can be placed on a property more than once to declare an index, with a name,
 * uniqueness, a full-text flag and extra field names; by default an index is non-unique and has no
 * extra fields.
 */
using System;

namespace QuaraNo.Orm.Entities
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class EntityFieldIndexAttribute : Attribute
	{
		public EntityFieldIndexAttribute()
		{
			this.Unique = false;
			this.AdditionalFields = null;
		}
		public EntityFieldIndexAttribute(string name):this()
		{
			this.Name = name;
		}
		public virtual string Name
		{
			get;
			set;
		}
		public virtual bool Unique
		{
			get;
			set;
		}
		public virtual bool FullTextIndex
		{
			get;
			set;
		}
		public virtual string[] AdditionalFields
		{
			get;
			set;
		}

	}
}

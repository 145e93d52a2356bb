/*
 * Declares the fixed-name last-modified index on a property. Its overrides pin the index as
 * non-unique, non-full-text and without additional fields.
 */
using System;

namespace QuaraNo.Orm.Entities
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class EntityFieldLastModifiedIndexAttribute : EntityFieldIndexAttribute
	{
		public const string IndexName = "ix_lastmod";

		public EntityFieldLastModifiedIndexAttribute():base(IndexName)
		{

		}

		public override bool Unique {
			get
			{
				return false;
			}
			// The setters discard their values, so named arguments on the attribute cannot change
			// these settings.
			set
			{

			}
		}

		public override bool FullTextIndex {
			get
			{
				return false;
			}
			set
			{

			}
		}

		public override string[] AdditionalFields {
			get
			{
				return null;
			}
			set
			{

			}
		}
	}
}

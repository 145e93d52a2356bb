/*
 * Reads EntityFieldReferenceAttribute instances declared directly on a property or member
 * (inherited ones are skipped because inherit is false) and turns a set of them into the fields
 * they point at, in Priority order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuaraNo.Common;

namespace QuaraNo.Orm.Entities
{
	public static class AttributeExtensions
	{
		public static List<EntityFieldReferenceAttribute> EntityFieldReferences(this PropertyInfo property)
		{
			return property
			.GetCustomAttributes(false)
			.OfType<EntityFieldReferenceAttribute>()
			.ToList();
		}

		public static List<EntityFieldReferenceAttribute> EntityFieldReferences(this MemberInfo member)
		{
			return member
			.GetCustomAttributes(false)
			.OfType<EntityFieldReferenceAttribute>()
			.ToList();
		}

		public static List<iEntityField> EntityFields(this IEnumerable<EntityFieldReferenceAttribute> referenceAttributes)
		{
			// A null input gives null rather than an empty list; ties in Priority keep their input
			// order because OrderBy is stable.
			if(referenceAttributes==null) return null;
			return referenceAttributes.OrderBy(r=>r.Priority).Select(r=>r.Field).ToList();
		}

	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QuaraNo.Common
{
	public static class Types
	{

		/// <summary>
		/// Searches every assembly loaded in the application domain for concrete classes that
		/// implement the interface.
		/// </summary>
		public static List<Type> FindTypesWithInterface(Type interfaceType)
		{
			var result = new List<Type>();

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type?[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					types = ex.Types;
				}

				result.AddRange(types.Where(t => t != null && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.HasInterface(interfaceType))!);
			}

			return result;
		}

	}
}

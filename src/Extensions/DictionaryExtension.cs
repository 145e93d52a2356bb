/*
 * Reads a value from a non-generic dictionary by string key and converts it with To<T>; a null
 * dictionary or an absent key hands null to To<T>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraNo.Common;

namespace QuaraNo.Orm.Extensions
{
    public static class DictionaryExtension
    {
        public static T GetValue<T>(this System.Collections.IDictionary dictionary, string key)
        {
            var value = dictionary != null && dictionary.Contains(key) ? dictionary[key] : null;
            return value.To<T>();
        }
    }
}

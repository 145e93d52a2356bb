using System;
using System.Data;

using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{

    /// <summary>
    /// Functions used by the provider to handle different datatypes
    /// 
    /// Standard Datatypes are handled by the framework
    /// Version iOS217(iOS2.1.7) defines following types as Standard Types:
    /// 
    ///   bool, byte, char, DateTime, decimal, Guid, double, short, int, long, sbyte, float, string, ushort, uint, ulong
    ///   Otherwise marked as null for the ConvertValueSource type
    /// 
    /// If other types are used as entity class fields, the functions must be implemented 
    /// by the handler and applied to the source type(field)
    /// 
    /// </summary>
    public interface iDBProviderDataReaderHandler
    {
        /// <summary>
        /// Converts the datareader column into a property with the given type
        /// </summary>
        /// <param name="datareader"></param>
        /// <param name="fv"></param>
        void SetValue(IDataReader datareader, FieldValue fv);
    }
}

using System.Collections;

namespace QuaraNo.Orm
{
    /// <summary>
    /// One record of a data collection, read by field, name or position.
    /// </summary>
    public interface iWillowDataCollectionRecord : IEnumerable
    {
        /// <summary>
        /// Position of the record in its collection.
        /// </summary>
        int RecordNr { get; set; }

        /// <summary>
        /// Returns the MetaDataField by specifing the Field
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        object this[iMetaDataField imdf] { get; }

        /// <summary>
        /// Returns the MetaDataField by specifing the field by the fieldname
        /// </summary>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        object this[string fieldname] { get; }

        /// <summary>
        /// Returns the MetaDataField by specifing the field by the
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        object this[int index] { get; }

        /// <summary>
        /// Fields of the record, in column order.
        /// </summary>
        MetaDataFieldCollection Fields { get; }

        /// <summary>
        /// Value and field of the given column.
        /// </summary>
        FieldValue GetFieldValue(iMetaDataField imdf);

        /// <summary>
        /// Same lookup, by field name.
        /// </summary>
        FieldValue GetFieldValue(string fieldname);

        /// <summary>
        /// Same lookup, by position.
        /// </summary>
        FieldValue GetFieldValue(int index);  

        /// <summary>
        /// Reads the value and returns it as T.
        /// </summary>
        T Value<T>(iMetaDataField imdf);
        /// <summary>
        /// Same read, by field name.
        /// </summary>
        T Value<T>(string fieldname);        
        /// <summary>
        /// Same read, by position.
        /// </summary>
        T Value<T>(int index);
    }

}

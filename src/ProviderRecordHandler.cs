/*
 * Keeps one FieldValue per metadata field for the row a data reader is positioned on. Both
 * constructors build the value slots once, in field order, and SetRecord refills them for each row
 * by handing every slot to the data reader handler. The same FieldValue objects are reused and
 * overwritten from row to row. BreakProcess is a flag this class stores but does not read.
 */
namespace QuaraNo.Orm;

using System;
using System.Collections.Generic;

/// <summary>
/// Holds the field values of the current record read from a data reader
/// </summary>
public class ProviderRecordHandler
{
    /// <summary>
    /// Constructor provides access to the database reader to process records
    /// and to the MetaDataFields the reader is supplying
    /// </summary>
    /// <param name="Fields">Fields in the current DataReader</param>
    /// <param name="DataReaderHandler">Database reader</param>
    public ProviderRecordHandler(MetaDataFieldCollection Fields, iDBProviderDataReaderHandler DataReaderHandler)
    {
        this._DataReaderHandler = DataReaderHandler;
        this._Fields = Fields;
        
        foreach(iMetaDataField mdf in this._Fields)
        {
            this._values.Add(new FieldValue(mdf));
        }
    }

    public ProviderRecordHandler(List<iMetaDataField> fields, iDBProviderDataReaderHandler DataReaderHandler)
    {
        this._DataReaderHandler = DataReaderHandler;
        this._Fields = new MetaDataFieldCollection(fields);

        foreach(iMetaDataField mdf in this._Fields)
        {
            this._values.Add(new FieldValue(mdf)
            );
        }
    }

    public bool BreakProcess
    {
        get => this._exit;
        set => this._exit = value;
    }

    // current record being processed/enumerated to
    public int Current => this._RecordCurrent;

    /// <summary>
    /// Positional access follows the field order used in the constructor, so index 0 is the first
    /// field of the collection.
    /// </summary>
    public FieldValue this[int index] => this._values[index];

    /// <summary>
    /// Walks the list comparing MetaData with == and returns null for a field that has no slot in
    /// this record.
    /// </summary>
    public FieldValue? this[iMetaDataField field]
    {
        get
        {
            foreach(var v in this._values)
            {
                if(v.MetaData == field)
                {
                    return v;
                }
            }
            return null;
        }
    }

    public MetaDataFieldCollection Fields => this._Fields;

    public void SetRecord(System.Data.IDataReader datareader)
    {
        if(this._DataReaderHandler != null)
        {
            if(this._Fields != null && this._Fields.Count > 0)
            {
                // The counter goes up before the values are set, so Current is 0 before any row
                // and 1 once the first row has been read.
                ++this._RecordCurrent;
                foreach(iMetaDataField mdf in this._Fields)
                {
                    var fv = this[mdf];
                    this._DataReaderHandler.SetValue(datareader, fv);
                }
            }
            else
            {
                throw new Exception("No fields defined");
            }
        }
        else
        {
            throw new Exception("DataReaderHandler not set in ProviderRecordHandler");
        }
    }

    private iDBProviderDataReaderHandler _DataReaderHandler;

    private MetaDataFieldCollection _Fields;

    private int _RecordCurrent;

    private bool _exit;

    private List<FieldValue> _values = new List<FieldValue>();
}

/*
 * Base for records that keep their values in a FieldValueCollection built from an iMetaDataTable.
 * Clear replaces the collection with a fresh one from the metadata, and the constructor calls it
 * so _Values is set before any setter runs. The public setters check the name against the metadata
 * before writing, and the typed helpers turn text into int, decimal or DateTime, storing null for
 * empty, zero-or-negative, minimum-date or unconvertible input.
 */
namespace QuaraNo.Orm;

using System;

public abstract class RecordBase
{
    protected iDBProvider? _Provider;
    protected FieldValueCollection _Values;

    private iMetaDataTable _MetaData;

    protected iMetaDataTable MetaData => this._MetaData;

    protected RecordBase(iMetaDataTable metaData)
    {
        this._MetaData = metaData;
        this.Clear();
    }

    protected void Clear() => this._Values = this._MetaData.GetFieldValueCollection();

    /// <summary>
    /// Indicates whether this record already exists
    /// </summary>
    public bool IsExisting => this._Values.IsExisting;
    
    protected void ResetDirty() => this._Values.ResetDirty();

    /// <summary>
    /// Clears the value and marks it null in two separate steps; a name the metadata does not
    /// contain throws FieldDoesNotExistException.
    /// </summary>
    protected void SetFieldToNull(string FieldName)
    {
        if(this.CheckFieldExists(FieldName))
        {
            this._Values[FieldName].Value = null;
            this._Values[FieldName].isNull = true;
        }
        else
        {
            throw new FieldDoesNotExistException(FieldName);
        }
    }

    protected bool CheckFieldExists(string FieldName)
    {
        return this.MetaData.Contains(FieldName);
    }

    public void SetValue(string FieldName, object? val)
    {
        if(this.CheckFieldExists(FieldName))
        {
            this._Values[FieldName].Value = val;
        }
        else
        {
            throw new FieldDoesNotExistException(FieldName);
        }
    }

    public bool SetValueAsIntOrNull(string ColumnName, int val)
    {
        // Only positive values are stored; for example 5 is written as 5, while 0 or -3 clear the
        // field to null.
        if(val > 0)
        {
            this.SetValue(ColumnName, val);
        }
        else
        {
            this.SetFieldToNull(ColumnName);
        }

        return true;
    }

    public bool SetValueAsIntOrNull(string ColumnName, string val)
    {
        var retVal = false;

        // An empty string becomes "0", which the int overload turns into null; text such as "abc"
        // makes ToInt32 throw, the catch nulls the field and the method returns false.
        if(val == "")
        {
            val = "0";
        }

        try
        {
            this.SetValueAsIntOrNull(ColumnName, System.Convert.ToInt32(val));
            retVal = true;
        }
        catch
        {
            this.SetFieldToNull(ColumnName);
        }

        return retVal;
    }

    public bool SetValueAsDecimalOrNull(string ColumnName, string val)
    {
        var retVal = false;

        try
        {
            // Empty text is a valid null and returns true; text that ToDecimal rejects also nulls
            // the field but returns false.
            if(val != "")
            {
                this.SetValue(ColumnName, System.Convert.ToDecimal(val));
                retVal = true;
            }
            else
            {
                this.SetFieldToNull(ColumnName);
                retVal = true;
            }
        }
        catch
        {
            this.SetFieldToNull(ColumnName);
        }

        return retVal;
    }

    public bool SetValueAsDateTimeOrNull(string ColumnName, string val)
    {
        var retVal = false;

        if(val == "")
        {
            this.SetFieldToNull(ColumnName);
            retVal = true;
        }
        else
        {
            var d = DateTime.MinValue;

            try
            {
                d = System.Convert.ToDateTime(val);

                // A parsed DateTime.MinValue is treated like empty input and stored as null,
                // returning true.
                if (d == DateTime.MinValue)
                {
                    this.SetFieldToNull(ColumnName);
                    retVal = true;
                }
                else
                {
                    this.SetValue(ColumnName, d);
                    retVal = true;
                }
            }
            catch
            {
                this.SetFieldToNull(ColumnName);
            }
        }

        return retVal;
    }

    protected FieldValue Value(string FieldName) => this._Values[FieldName];
}

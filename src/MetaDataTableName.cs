namespace QuaraNo.Orm;

/// <summary>
/// Describes a database object name in <see cref="QuaraNo.Orm.MetaDataTable"/>
/// </summary>
public class MetaDataTableName 
{
    private string _MetaDataTableName = string.Empty;

    public MetaDataTableName()
    {
    }

    public MetaDataTableName(string Name)
    {
        this._MetaDataTableName = Name;
    }

    public string TableName => this._MetaDataTableName;

    public override string ToString() => this._MetaDataTableName;
}

/*
 * Declares callback delegate types for saving, row handling, fetching records as a row number plus
 * field values, and producing condition values.
 */
using QuaraNo.Orm.Entities;
namespace QuaraNo.Orm
{
    public delegate void BeforeSaveDelegate();

    public delegate void ProviderDatarowCallback(ProviderRecordHandler handler);

    public delegate void FetchDelegate(int recordNumber, Dictionary<iMetaDataField, object> values);

    public delegate object ConditionActiveValueDelegate();
}

namespace QuaraNo.Orm;

using System;

public abstract class ProviderCommandBase
{
    /// <summary>
    /// Tells whether the passed value comes from the data source
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    protected virtual bool IsDataSourceValue(FieldValue value)
    {
        if(value == null)
            return false;
        return value.ValueFromDatasource;
    }

    /// <summary>
    /// Returns a copy of the conditions with their fields rewritten to the fields of the alias table
    /// </summary>
    /// <param name="conditions">ConditionCollection to manipulate</param>
    /// <param name="alias">Metadata table whose fields replace those in the conditions</param>
    protected virtual ICondition? RewriteConditionsToAliasTable(ICondition conditions, iMetaDataTable alias)
    {
        var retVal = conditions.Clone();
        RecursiveRewriteToAlaias(retVal, alias);
        return retVal;
    }

    protected virtual void RecursiveRewriteToAlaias(ICondition? conditions, iMetaDataTable alias)
    {
        if(conditions == null) return;

        if(conditions is ConditionCollection cc)
        {
            foreach(ICondition cexpr in cc)
            {
                RecursiveRewriteToAlaias(cexpr, alias);
            }
            return;
        }
        else if(conditions is ConditionExpression ce)
        {
            ce.MetaDataField = alias[ce.Field];
            return;
        }
        else if(conditions is ConditionMatch cm)
        {
            // Fields are matched by name on the alias table. A missing name throws
            // FieldDoesNotExistException.
            cm.MetaDataField = alias[cm.MetaDataField.Name];
            return;
        }
        else if(conditions is ConditionFieldEqual cfe)
        {
            cfe.MetaDataField = alias[cfe.MetaDataField.Name];
            return;
        }
        else if(conditions is Condition c)
        {
            // A field reference on the right-hand side is rewritten too, so both sides of the
            // comparison point to the alias table.
            c.MetaDataField = alias[conditions.MetaDataField.Name];
            if(conditions.Value is ConditionValueFieldReference cfr)
            {
                cfr.Field = alias[cfr.Field.Name];
            }
        }
        else
        {
            // Any condition type not listed above is rejected rather than left unchanged.
            throw new NotImplementedException();
        }
    }
}

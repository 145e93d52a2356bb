/*
 * Caches projected models by primary key while result rows are processed, so rows sharing a key
 * resolve to one model instance. The second overload lets a callback adjust or replace a newly
 * mapped model before it is cached.
 */
using QuaraNo.Orm.MetaData;

namespace QuaraNo.Orm.Entities;

public static class FetchByDelegateExtensions
{
    public static T GetOrCreateModel<I,T>(this Dictionary<I,T> itemList, iMetaDataField primaryKey, Dictionary<iMetaDataField,object?> values, EntityProjectorMapper mapping)
    {
        I primaryKeyValue = values.ByField<I>(primaryKey);
        T? model = itemList.Where(item=>EqualityComparer<I>.Default.Equals( item.Key, primaryKeyValue )).Select(item=>item.Value).FirstOrDefault();
        if(model == null)
        {
            model = (T)mapping.FromDictionary(values);
            itemList.Add(primaryKeyValue, model);
        }
        return model;
    }
    
    /// <summary>
    /// Like above, but onAddNew can adjust or replace a new model before it is cached; it is not
    /// called for cached models.
    /// </summary>
    public static T GetOrCreateModel<I,T>(this Dictionary<I,T> itemList, iMetaDataField primaryKey, Dictionary<iMetaDataField,object?> values, EntityProjectorMapper mapping, Func<T,Dictionary<iMetaDataField,object?>,T> onAddNew)
    {
        I primaryKeyValue = values.ByField<I>(primaryKey);
        T? model = itemList.Where(item=>EqualityComparer<I>.Default.Equals( item.Key, primaryKeyValue )).Select(item=>item.Value).FirstOrDefault();
        if(model == null)
        {
            
            model = (T)mapping.FromDictionary(values);
            
            if(onAddNew != null)
                model = onAddNew(model, values);
            
            itemList.Add(primaryKeyValue, model);
        }
        return model;
    }


}

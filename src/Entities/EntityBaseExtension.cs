/*
 * Extension helpers for EntityBase: an existence check that treats null as not existing, and a
 * save that writes only dirty entities and throws when the helper reports failure.
 */
namespace QuaraNo.Orm.Entities;

public static class EntityBaseExtension 
{
    public static bool Exists(this EntityBase entity)
    {
        if (entity == null)
            return false;

        return entity.IsExisting;
    }

    public static void Save(this EntityBase entity, EntityHelper entityHelper) => Save(entity, entityHelper, null);
    
    public static void Save(this EntityBase entity, EntityHelper entityHelper, OnSaveDoneDelegate onSaved)
    {
        if (entity == null)
            throw new NullReferenceException();

        if (entity.IsDirty)
        {
            ProviderResult pr;
            // The result is compared with false through whatever comparison ProviderResult
            // defines; on failure its Error text becomes the message, or a generic one naming the
            // entity type.
            if ((pr = entityHelper.Save(entity)) == false)
                throw new Exception(pr.Error ?? "Could not save " + entity.GetType().Name);

            // onSaved runs only after a successful write, so a clean entity never triggers it.
            if (onSaved != null)
                onSaved();
        }
    }

    public delegate void OnSaveDoneDelegate();


}

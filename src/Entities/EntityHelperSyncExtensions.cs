/*
 * Brings stored entities of type T in line with a sequence of models M. Each model is matched to
 * an existing entity with findExisting, or gets a new T set up by createNew; updateEntity then
 * copies values, and the entity is saved only if it ended up dirty. Existing entities left
 * unmatched are deleted through deleteEntity when given, otherwise through EntityHelper.Delete.
 * The result is true when any save or delete counted.
 */
namespace QuaraNo.Orm.Entities;

public static class EntityHelperSyncExtensions
{
    public static bool SyncEntityList<T, M>(this EntityHelper entityHelper,
        ICondition getCurrentCondition,
        Func<M, IEnumerable<T>, T> findExisting,
        Action<M, T> createNew,
        Action<M, T> updateEntity,
        Func<T, bool> deleteEntity,
        IEnumerable<M> syncModels
        )
        where T : iEntity, new()
    {
        // The current set is loaded with FetchCollection<T> under the given condition and then
        // synced like a supplied list.
        var current = entityHelper.FetchCollection<T>(getCurrentCondition);
        return SyncEntityList<T, M>(entityHelper, current, findExisting, createNew, updateEntity, deleteEntity, syncModels);
    }

    public static bool SyncEntityList<T, M>(this EntityHelper entityHelper,
        IEnumerable<T> existing,
        Func<M, IEnumerable<T>, T> findExisting,
        Action<M, T> createNew,
        Action<M, T> updateEntity,
        Func<T, bool> deleteEntity,
        IEnumerable<M> syncModels
        )
        where T : iEntity, new()
    {
        var updatedCount = 0;

        var updated = new List<T>();
        foreach (var model in syncModels)
        {
            var existingT = findExisting(model, existing);
            if (existingT == null)
            {
                existingT = new T();
                createNew?.Invoke(model, existingT);
            }

            updateEntity?.Invoke(model, existingT);

            // A failed save throws with the result's SQL text and stops the sync; saves already
            // made are not undone here.
            if (existingT.IsDirty)
            {
                var result = entityHelper.Save(existingT);
                if (!result.OK)
                    throw new Exception("Failed to save entity: " + result.Sql);
                updatedCount++;
            }

            updated.Add(existingT);
        }

        // Except uses T's default equality, so an existing entity counts as kept only when
        // findExisting returned an instance equal to it.
        var deleting = existing.Except(updated);
        foreach (var deleted in deleting)
        {
            if (deleteEntity != null)
            {
                // Only a true result from the callback is counted as a change.
                if (deleteEntity(deleted))
                    updatedCount++;
            }
            else
            {
                var result = entityHelper.Delete(deleted);
                if (result)
                    updatedCount++;
            }
        }

        return updatedCount > 0;
    }
}

/*
 * Lets a provider update handler settings from the environment, returning a success flag.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    public interface IDBProviderFromEnvironment
    {
        bool UpdateSettingsFromEnvironment(EntityProviderHandlerSettings settings);
    }
}

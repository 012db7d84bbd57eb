/*
 * Lets any IMutableSettingsStore hand out an UpdateContext for one settings type, bound to that
 * store.
 */
namespace MiroNor.Common.Configuration
{
    public static class MutableSettingsStoreExtensions
    {
        public static UpdateContext<TAppSettings> GetUpdateContext<TAppSettings>(this IMutableSettingsStore @this) where TAppSettings : class, IAppSettings, new()
        {
            return new UpdateContext<TAppSettings>(@this);
        }
    }
}

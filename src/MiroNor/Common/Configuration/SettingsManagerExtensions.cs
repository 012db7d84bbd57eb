/*
 * Convenience operations over ISettingsManager: reading a stored hash, loading settings with or
 * without authorization options, and marking that the previous launch crashed. Each operation
 * checks the manager for null before doing anything else.
 */
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Configuration
{
    public static class SettingsManagerExtensions
    {
        public static string GetPersistedRemoteSettingsHash([NotNull] this ISettingsManager manager)
        {
            if (manager == null) throw new System.ArgumentNullException(nameof(manager));

            // Returns null when the key was never stored.
            return manager.GetOrDefault<string>("RemoteSettingsHashKey");
        }

        public static async Task LoadUnauthenticated([NotNull] this ISettingsManager manager, [CanBeNull] string cidOrLogonDomain, [CanBeNull] string ipOrHostName, CancellationToken cancellation = default)
        {
            if (manager == null) throw new System.ArgumentNullException(nameof(manager));

            await manager.Load(GetUnauthenticatedLoadOptions(cidOrLogonDomain, ipOrHostName), cancellation);
        }

        public static async Task LoadAuthenticated([NotNull] this ISettingsManager manager, CancellationToken cancellation = default)
        {
            if (manager == null) throw new System.ArgumentNullException(nameof(manager));

            await manager.Load(GetAuthenticatedLoadOptions(), cancellation);
        }

        public static void SetIsPreviousLaunchCrashedFlag([NotNull] this ISettingsManager manager, string prefix)
        {
            if (manager == null) throw new System.ArgumentNullException(nameof(manager));

            // Both keys are overwritten regardless of their current values; with prefix App they
            // are App.IsPreviousLaunchCrashed and App.LastNavigatedItem.
            manager.AddOrUpdate<bool?>($"{prefix}.IsPreviousLaunchCrashed", true, (s, b) => true);
            // Stores a null int? to clear the last navigated item.
            manager.AddOrUpdate($"{prefix}.LastNavigatedItem", default(int?), (s, b) => default(int?));
        }

        private static IOptions GetUnauthenticatedLoadOptions(string cidOrLogonDomain, string server)
        {
            // Option names are taken from SettingsUriResolver's property names so they match those
            // properties; either value may be null.
            return new Options(new[]
            {
                new Option<string>(nameof(SettingsUriResolver.LogonDomain), cidOrLogonDomain),
                new Option<string>(nameof(SettingsUriResolver.Server), server),
            });
        }

        private static IOptions GetAuthenticatedLoadOptions()
        {
            // Carries only the UseAuthorization flag, set to true.
            return new Options(new IOption<object>[]
            {
                new Option<object>("UseAuthorization", true),
            });
        }
    }
}

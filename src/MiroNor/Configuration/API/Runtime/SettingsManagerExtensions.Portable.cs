/*
 * Reads, writes and deletes three entries that an ISettingsManager holds under fixed keys: the
 * remote settings JSON tree, its hash string and the list of URIs that settings were resolved
 * from. Each entry has a getter with a fallback, a setter that replaces any earlier value, and an
 * async delete. Application's clear sign-in action calls the three deletes in turn.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Configuration;
using Newtonsoft.Json.Linq;

namespace MiroNor.Configuration.API.Runtime
{
    internal static class SettingsManagerExtensions
    {
        private const string RemoteSettingsKey = "RemoteSettingsStore";
        private const string SettingsResolvedUrisKey = "SettingsResolvedUris";
        /// <summary>
        /// Internal rather than private, so other code in the assembly can refer to the hash entry
        /// by this key.
        /// </summary>
        internal const string RemoteSettingsHashKey = "RemoteSettingsHashKey";

        [CanBeNull]
        public static JToken GetRemoteSettings([NotNull] this ISettingsManager @this)
        {
            // Returns null when nothing is stored under the key.
            return @this.GetOrDefault<JToken>(RemoteSettingsKey, null);
        }

        public static void SetRemoteSettings([NotNull] this ISettingsManager @this, [CanBeNull] JToken remoteSettings)
        {
            // The update delegate ignores the previous value, so a later call overwrites an
            // earlier one.
            @this.AddOrUpdate(RemoteSettingsKey, remoteSettings, (key, prev) => remoteSettings);
        }

        [NotNull]
        public static Task DeleteRemoteSettingsAsync([NotNull] this ISettingsManager @this)
        {
            return @this.DeleteAsync(RemoteSettingsKey);
        }

        [CanBeNull]
        public static string GetRemoteSettingsHash([NotNull] this ISettingsManager @this)
        {
            return @this.GetOrDefault<string>(RemoteSettingsHashKey, null);
        }

        [CanBeNull]
        public static string SetRemoteSettingsHash([NotNull] this ISettingsManager @this,
            [CanBeNull] string settingsHash)
        {
            // Hands back whatever AddOrUpdate returns for this entry.
            return @this.AddOrUpdate(RemoteSettingsHashKey, settingsHash, (key, prev) => settingsHash);
        }

        [NotNull]
        public static Task DeleteRemoteSettingsHashAsync([NotNull] this ISettingsManager @this)
        {
            return @this.DeleteAsync(RemoteSettingsHashKey);
        }

        [NotNull]
        public static IEnumerable<string> GetSettingsResolvedUris([NotNull] this ISettingsManager @this)
        {
            // Falls back to an empty sequence when the key is absent, so readers get something to
            // enumerate.
            return @this.GetOrDefault<IEnumerable<string>>(SettingsResolvedUrisKey,
                Enumerable.Empty<string>());
        }

        public static void SetSettingsResolvedUris([NotNull] this ISettingsManager @this,
            [CanBeNull] IEnumerable<string> settingsResolvedUris)
        {
            // A null argument becomes an empty list, and ToList copies the sequence now, so the
            // stored value is a fixed list rather than a lazy query that would run again on each
            // read.
            var resolvedUris = (settingsResolvedUris ?? Enumerable.Empty<string>()).ToList();
            @this.AddOrUpdate<IEnumerable<string>>(SettingsResolvedUrisKey, resolvedUris,
                (key, prev) => resolvedUris);
        }

        [NotNull]
        public static Task DeleteSettingsResolvedUrisAsync([NotNull] this ISettingsManager @this)
        {
            return @this.DeleteAsync(SettingsResolvedUrisKey);
        }
    }
}

/*
 * Writes and reads a settings hash inside a JSON token under one fixed key.
 */
using Newtonsoft.Json.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Configuration.API.Runtime.Extensions
{
    internal static class RemoteSettingsJTokenExtensions
    {
        const string RemoteSettingsHasKey = "_RemoteSettingsHashKey";

        [CanBeNull]
        public static string GetRemoteSettingsHash([NotNull] this JToken @this)
        {
            return (string)@this[RemoteSettingsHasKey];
        }

        [NotNull]
        public static JToken WithRemoteSettingsHash([NotNull] this JToken @this, [CanBeNull] string settingsHash)
        {
            // A null hash is written as an empty string, so reading it back gives "" rather than
            // null.
            @this[RemoteSettingsHasKey] = new JValue(settingsHash ?? string.Empty);
            return @this;
        }
    }
}

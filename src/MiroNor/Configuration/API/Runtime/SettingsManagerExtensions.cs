using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Configuration;

namespace MiroNor.Configuration.API.Runtime
{
	/// <summary>
	/// Keys and accessors for what RemoteSettingsStore persists through ISettingsManager.
	/// Application deletes the same three entries when sign-in info is cleared.
	/// </summary>
	internal static class SettingsManagerExtensions
	{
		private const string RemoteSettingsKey = "RemoteSettingsStore";
		private const string SettingsResolvedUrisKey = "SettingsResolvedUris";
		/// <summary>
		/// Internal rather than private, so other types in this assembly can reach the same entry.
		/// </summary>
		internal const string RemoteSettingsHashKey = "RemoteSettingsHashKey";

		#region remote settings

		/// <summary>
		/// Gets the remote settings.
		/// </summary>
		/// <param name="this">The <see cref="ISettingsManager"/>.</param>
		[CanBeNull]
		public static JToken GetRemoteSettings([NotNull] this ISettingsManager @this)
			=> @this.GetOrDefault(RemoteSettingsKey, (JToken) null);

		/// <summary>
		/// Sets the remote settings.
		/// </summary>
		/// <param name="this">The <see cref="ISettingsManager"/>.</param>
		/// <param name="remoteSettings">The remote settings.</param>
		public static void SetRemoteSettings([NotNull] this ISettingsManager @this, [CanBeNull] JToken remoteSettings)
			=> @this.AddOrUpdate(RemoteSettingsKey, remoteSettings, (key, prev) => remoteSettings);

		/// <summary>
		/// Deletes the remote settings.
		/// </summary>
		/// <param name="this">The <see cref="ISettingsManager"/>.</param>
		[NotNull]
		public static Task DeleteRemoteSettingsAsync([NotNull] this ISettingsManager @this)
			=> @this.DeleteAsync(RemoteSettingsKey);
		#endregion


		#region remote hash

		/// <summary>
		/// Gets the remote settings hash.
		/// </summary>
		/// <param name="this">The <see cref="ISettingsManager"/>.</param>
		[CanBeNull]
		public static string GetRemoteSettingsHash([NotNull] this ISettingsManager @this)
			=> @this.GetOrDefault<string>(RemoteSettingsHashKey, null);

		/// <summary>
		/// Sets the remote settings hash.
		/// </summary>
		/// <param name="this">The <see cref="ISettingsManager"/>.</param>
		/// <param name="settingsHash">The settings hash.</param>
		[CanBeNull]
		public static string SetRemoteSettingsHash([NotNull] this ISettingsManager @this,
			[CanBeNull] string settingsHash)
			=> @this.AddOrUpdate(RemoteSettingsHashKey, settingsHash, (key, prev) => settingsHash);

		/// <summary>
		/// Deletes the remote settings hash.
		/// </summary>
		/// <param name="this">The <see cref="ISettingsManager"/>.</param>
		[NotNull]
		public static Task DeleteRemoteSettingsHashAsync([NotNull] this ISettingsManager @this)
			=> @this.DeleteAsync(RemoteSettingsHashKey);
		#endregion


		#region settings resolved uris

		/// <summary>
		/// Gets the resolved uris.
		/// </summary>
		/// <param name="this">The <see cref="ISettingsManager"/>.</param>
		[NotNull]
		public static IEnumerable<string> GetSettingsResolvedUris([NotNull] this ISettingsManager @this)
			=> @this.GetOrDefault<IEnumerable<string>>(SettingsResolvedUrisKey, Enumerable.Empty<string>());

		/// <summary>
		/// Sets the resolved uris.
		/// </summary>
		/// <param name="this">The <see cref="ISettingsManager"/>.</param>
		/// <param name="settingsResolvedUris">The settings resolved uris.</param>
		public static void SetSettingsResolvedUris([NotNull] this ISettingsManager @this,
			[CanBeNull] IEnumerable<string> settingsResolvedUris)
		{
			// Materialized so a list is stored rather than a lazy query that runs again on each
			// read; null is stored as an empty list.
			var resolvedUris = (settingsResolvedUris ?? Enumerable.Empty<string>()).ToList();
			@this.AddOrUpdate(SettingsResolvedUrisKey, (IEnumerable<string>) resolvedUris,
							  (key, prev) => resolvedUris);
		}

		/// <summary>
		/// Deletes the resolved uris.
		/// </summary>
		/// <param name="this">The <see cref="ISettingsManager"/>.</param>
		[NotNull]
		public static Task DeleteSettingsResolvedUrisAsync([NotNull] this ISettingsManager @this)
			=> @this.DeleteAsync(SettingsResolvedUrisKey);
		#endregion
	}
}

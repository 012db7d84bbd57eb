/*
 * Downloads application settings as JSON from a remote settings service, serves typed sections of
 * that JSON, and saves it through the settings manager. `Load` picks the endpoint. An authorized
 * load uses the known settings URI and sends the stored hash as an ETag. An unauthorized load
 * tries the resolver's URIs until one answers. It then follows any `SettingsUri` redirect found in
 * the new settings. Fresh JSON waits in `_rawSettings` until `Persist` writes it together with its
 * hash and resolved URIs. After the app starts, an authorized load also arms a timer that reloads
 * and persists periodically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application;
using MiroNor.Common.Collections;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Timing;
using MiroNor.Configuration.API.Common.Settings;
using MiroNor.Configuration.API.Runtime.Extensions;

#pragma warning disable 1591

namespace MiroNor.Configuration.API.Runtime
{
	public sealed class RemoteSettingsStore : ISettingsStore, ISettingsLoader, ISettingsPersistor, IMergePolicy
	{
		private const string LogonDomainOption = "LogonDomain";
		private const string ServerOption = "Server";
		private const string UseAuthorizationOption = "UseAuthorization";
		/// <summary>
		/// This sentinel is compared by reference and means the server reported no change. A `null`
		/// result, by contrast, means the request failed.
		/// </summary>
		private static readonly JToken NotModifiedSettings = new JObject();

		private readonly TypeDictionary<IAppSettings> _settings;
		/// <summary>
		/// A new `Settings.Client` is built for every request, and `_logonDomain` is read at call
		/// time.
		/// </summary>
		private readonly Func<string, RequestOptions, bool, Task<SettingsResult>> _getSettings;
		private readonly ISettingsUriResolver _settingsUriResolver;
		private readonly ISettingsManager _settingsManager;
		private readonly INotifier _notifier;
		private readonly IRegistrar _registrar;
		private readonly IClock _clock;

		private ITimer _settingsSyncTimer;
		private RequestOptions _requestOptions;
		private Uri _settingsUri;
		private JToken _rawSettings;
		/// <summary>
		/// Set only by an unauthorized load that falls back to the candidate endpoints. It is saved
		/// on persist so the next load can detect resolver changes.
		/// </summary>
		private IList<string> _resolvedUris;
		private string _settingsHash;
		private string _logonDomain;

		public RemoteSettingsStore([NotNull] Func<IWebApiClient> webClientFactory,
			[NotNull] ISettingsUriResolver settingsUriResolver,
			[NotNull] ISettingsManager settingsManager,
			[NotNull] IAppDefinition appDefinition,
			[NotNull] IAppVersion appVersion,
			[NotNull] OperatingSystems operatingSystems,
			[NotNull] INotifier notifier,
			[NotNull] IRegistrar registrar,
			[NotNull] IClock clock,
			[NotNull] IAppLifetime appLifetime)
		{
			_settings = new TypeDictionary<IAppSettings>();
			_getSettings = (uri, options, prependRouteAndVersionPrefix) =>
			{
				var client = new Settings.Client(webClientFactory(), GetUri(uri), options, prependRouteAndVersionPrefix);
				return client.GetSettingsAsync(_logonDomain, appDefinition.ApplicationKey, appVersion.Version,
					operatingSystems);
			};
			_settingsUriResolver = settingsUriResolver;
			_settingsManager = settingsManager;
			_notifier = notifier;
			_registrar = registrar;
			_clock = clock;
			appLifetime.Started += OnAppFunctionalityStarted;
			appLifetime.Stopped += OnAppFunctionalityStopped;
		}


		#region implementation

		/// <summary>
		/// Finds the top-level property whose name equals the default's `ApplicationKey`, ignoring
		/// case. That property is deserialized into the default's runtime type. If there is no JSON
		/// or no matching property, the default instance is returned.
		/// </summary>
		private TAppSettings GetAppSettings<TAppSettings>(JToken jToken,
			TAppSettings @default = null)
			where TAppSettings : class, IAppSettings, new()
		{
			if(@default == null)
				@default = new TAppSettings();
			var property = jToken
						  ?.Children()
						   .OfType<JProperty>()
						   .FirstOrDefault(
								p => p.Name.Equals(@default.ApplicationKey, StringComparison.OrdinalIgnoreCase));
			if(property == null)
				return @default;

			return (TAppSettings) jToken[property.Name].ToObject(@default.GetType());
		}

		/// <summary>
		/// Pending downloaded JSON takes precedence over the copy stored by the settings manager.
		/// </summary>
		private TAppSettings GetAppSettings<TAppSettings>(TAppSettings @default = null)
			where TAppSettings : class, IAppSettings, new()
		{
			var source = RawSettingsHasChanges() ? _rawSettings : _settingsManager.GetRemoteSettings();
			return GetAppSettings(source, @default);
		}

		private TAppSettings CreateAppSettings<TAppSettings>()
			where TAppSettings : class, IAppSettings, new()
		{
			if(RawSettingsHasChanges())
				return GetAppSettings(_rawSettings, default(TAppSettings));
			return GetAppSettings(default(TAppSettings));
		}

		private IEnumerable<string> GetSettingsResolvedUris()
			=> _settingsUriResolver.GetUris().Select(uri => uri.ToString());

		private Uri GetStoredSettingsUri()
			=> GetUri(GetAppSettings<BaseSettings>()?.SettingsUri);

		/// <summary>
		/// If no options are given, `UseAuthorization` stays unset, so `Load` takes the
		/// unauthorized path.
		/// </summary>
		private RequestOptions GetRequestOptions(IOptions options)
		{
			var requestOptions = new RequestOptions {RaiseFailedEvent = false};
			if(options != null && options.Count > 0)
			{
				var useAuthorization = options.TryGet<bool>(UseAuthorizationOption).GetValueOrDefault();
				if(useAuthorization)
					ApplyAuthorizationOnLoadOptions(options);
				else
					ApplyLoadOptions(options);
				requestOptions.UseAuthorization = useAuthorization;
			}
			return requestOptions;
		}

		/// <summary>
		/// Uses reflection to write `LogonDomain` and `Server` only if the resolver's type exposes
		/// writable properties with those names. A `null` logon domain reaches the resolver as an
		/// empty string, but `_logonDomain` keeps the `null`.
		/// </summary>
		private void ApplyLoadOptions(IOptions options)
		{
			var type = _settingsUriResolver.GetType();
			var logonDomainInfo = type.GetRuntimeProperty(LogonDomainOption);
			if(logonDomainInfo != null && logonDomainInfo.CanWrite)
			{
				var logonDomain = options.TryGet<string>(LogonDomainOption).GetValueOrDefault();
				_logonDomain = logonDomain;
				logonDomainInfo.SetValue(_settingsUriResolver, logonDomain ?? string.Empty);
			}

			var serverUrlInfo = type.GetRuntimeProperty(ServerOption);
			if(serverUrlInfo != null && serverUrlInfo.CanWrite)
			{
				var server = options.TryGet<string>(ServerOption).GetValueOrDefault();
				serverUrlInfo.SetValue(_settingsUriResolver, server);
			}
		}

		/// <summary>
		/// Takes the company id and the host of the current settings URI, then overwrites whatever
		/// the caller supplied for those two options.
		/// </summary>
		private void ApplyAuthorizationOnLoadOptions(IOptions options)
		{
			var baseSettings = Get<BaseSettings>().Value;

			var cid = baseSettings.Cid;
			var settingsUri = GetUri(baseSettings.SettingsUri);
			var ipOrHostName = settingsUri?.Authority;
			options.AddOrUpdate(new Option<string>(LogonDomainOption, cid), prev => cid);
			options.AddOrUpdate(new Option<string>(ServerOption, ipOrHostName), prev => ipOrHostName);
			ApplyLoadOptions(options);

			// Store settings uri.
			_settingsUri = settingsUri;
		}

		private void CleanUpSettingsCache()
		{
			_settings.Clear();
		}

		private bool RawSettingsHasChanges()
			=> _rawSettings != null && !ReferenceEquals(_rawSettings, NotModifiedSettings);

		/// <summary>
		/// The JSON is saved before its hash, because saving the hash can trigger re-registration.
		/// The type cache is cleared last, so the next `Get` reads the newly stored JSON.
		/// </summary>
		private async Task PersistChanges()
		{
			_settingsManager.SetRemoteSettings(_rawSettings);
			await PersistSettingsHash(_rawSettings.GetRemoteSettingsHash());

			//Cleanup
			_rawSettings = null;
			_settingsUri = null;

			if(_resolvedUris != null)
			{
				_settingsManager.SetSettingsResolvedUris(_resolvedUris);
			}

			CleanUpSettingsCache();
		}

		private async Task ShowLoadingProgress(Uri uri, int step = 1, int totalSteps = 1)
		{
			if(uri == null)
				return;
			// Progress is shown as a percentage of the candidates tried; for example, step 2 of 4
			// shows "50%".
			var message = $"Discovering settings...\n({uri.Authority} {Math.Round(step / (double) totalSteps * 100) + "%"})";
			await _notifier.Notify(message);
		}

		private async Task<bool> TryLoadAndUpdateLoadingProgress(Uri settingsUri,
			RequestOptions options,
			bool withHash = true)
		{
			if(settingsUri == null)
			{
				return false;
			}
			await ShowLoadingProgress(settingsUri);
			return await TryLoad(settingsUri, options, withHash, false);
		}

		private async Task<JToken> GetRemoteSettings(string requestUrl, RequestOptions options,
			bool withHash, bool prependRouteAndVersion)
		{
			// The `If-None-Match` ETag is sent only on authorized requests that ask for the hash.
			// Redirect hops skip it.
			if(options.UseAuthorization == true && withHash)
			{
				var hash = GetSettingsHash();
				if(!string.IsNullOrWhiteSpace(hash))
				{
					options.Headers["If-None-Match"] = new EntityTagHeaderValue(hash).Tag;
				}
			}

			try
			{
				var settings = await _getSettings(requestUrl, options, prependRouteAndVersion);
				if(!settings.HasChanges)
					return NotModifiedSettings;

				var result = JToken.FromObject(settings);
				_settingsHash = settings.ETag;

				return result.WithRemoteSettingsHash(_settingsHash);
			}
			catch
			{
				return null;
			}
		}

		private async Task<bool> TryLoad(Uri requestedUrl, RequestOptions options,
			bool withHash = true, bool prependRouteAndVersion = false)
		{
			try
			{
				if(requestedUrl == null)
				{
					return false;
				}

				var settings = await GetRemoteSettings(requestedUrl.ToString(), options, withHash, prependRouteAndVersion);

				if(settings == null)
					return false;

				// Only genuinely new JSON replaces the pending settings and clears the cache. A
				// not-modified reply leaves them as they are.
				if(!ReferenceEquals(settings, NotModifiedSettings))
				{
					_rawSettings = settings;
					CleanUpSettingsCache();
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Tries the candidates in order, with the route prefix added. The first one that answers
		/// becomes the current settings URI.
		/// </summary>
		private async Task<bool> TryLoadVariants(IEnumerable<string> variants,
			RequestOptions options)
		{
			var collected = variants.ToList();
			var step = 1;
			var totalSteps = collected.Count;
			foreach(var variant in collected)
			{
				var variantSettingsUri = GetUri(variant);
				await ShowLoadingProgress(variantSettingsUri, step, totalSteps);
				if(await TryLoad(variantSettingsUri, options, true, true))
				{
					_settingsUri = variantSettingsUri;
					return true;
				}
				step++;
			}
			return false;
		}

		/// <summary>
		/// Falls back to the stored hash whenever the in-memory hash is empty.
		/// </summary>
		private string GetSettingsHash()
		{
			if(string.IsNullOrWhiteSpace(_settingsHash))
			{
				_settingsHash = _settingsManager.GetRemoteSettingsHash();
			}
			return _settingsHash;
		}

		private async Task PersistSettingsHash(string hash)
		{
			if(!string.IsNullOrWhiteSpace(hash))
			{
				_settingsHash = _settingsManager.SetRemoteSettingsHash(hash);
				if(_settingsSyncTimer != null)
				{
					await _registrar.TryRegister();
				}
			}
		}

		/// <summary>
		/// Only authorized loads are synced. Each tick reloads, persists if the load succeeded, and
		/// then reschedules itself.
		/// </summary>
		private void ScheduleSettingsSync(Uri uri, RequestOptions options)
		{
			if(options?.UseAuthorization != true)
				return;

			var timeout = GetAppSettings<BaseSettings>().SettingsSyncInterval;
			if(timeout > TimeSpan.Zero)
			{
				// An existing timer is taken out and reused. Otherwise a new one is created. Any
				// timer that was put back in the meantime is disposed when this one is stored.
				var timer = Interlocked.Exchange(ref _settingsSyncTimer, null)
							?? _clock.CreateTimer(() => TryLoad(uri, options).ContinueWith(async t =>
							{
								if(t.Result) await Persist();
								ScheduleSettingsSync(uri, options);
							}));

				timer.Change(timeout);
				Interlocked.Exchange(ref _settingsSyncTimer, timer)?.Dispose();
				return;
			}

			// An interval of zero or less disables the sync and disposes the running timer.
			if(_settingsSyncTimer != null)
			{
				_settingsSyncTimer.Dispose();
				_settingsSyncTimer = null;
			}
		}

		/// <summary>
		/// Blank input yields `null`. Malformed text makes the `Uri` constructor throw.
		/// </summary>
		private Uri GetUri(string stringUri)
		{
			if(string.IsNullOrWhiteSpace(stringUri))
				return null;
			return new Uri(stringUri);
		}

		/// <summary>
		/// `_requestOptions` is `null` until a `Load` has run, so no sync is scheduled before then.
		/// </summary>
		private void OnAppFunctionalityStarted()
		{
			var uri = _settingsUri ?? GetStoredSettingsUri();
			ScheduleSettingsSync(uri, _requestOptions);
		}

		private void OnAppFunctionalityStopped()
		{
			if(_settingsSyncTimer != null)
			{
				_settingsSyncTimer.Dispose();
				_settingsSyncTimer = null;
			}
		}

		#endregion

		#region ISettingsProvider

		/// <summary>
		/// The typed instance is cached per type. The observable wrapper is new on every call.
		/// </summary>
		public IObservableValue<TAppSettings> Get<TAppSettings>()
			where TAppSettings : class, IAppSettings, new()
		{
			var settings = _settings.GetOrAdd<TAppSettings>(CreateAppSettings<TAppSettings>);
			return new ObservableValue<TAppSettings> {Value = settings};
		}
		#endregion

		#region ISettingsLoader

		public IPrincipal User { get; set; }

		/// <summary>
		/// `true` when the settings name no `SettingsUri`, or name one that differs, ignoring case,
		/// from the current URI's absolute form.
		/// </summary>
		public bool ReloadAdvised
		{
			get
			{
				var settingsUri = GetAppSettings<BaseSettings>()?.SettingsUri;
				if(settingsUri == null)
					return true;
				return !string.Equals(settingsUri, _settingsUri?.AbsoluteUri,
					StringComparison.InvariantCultureIgnoreCase);
			}
		}

		public async Task Load(IOptions options = null, CancellationToken cancellation = default)
		{
			try
			{
				var requestOptions = GetRequestOptions(options);
				_settingsUri = _settingsUri ?? GetStoredSettingsUri();
				_requestOptions = requestOptions;

				// Authorization based retrieval.
				if(requestOptions.UseAuthorization == true)
				{
					if(_settingsUri == null)
						throw new Exception("Authorized settings server is unknown.");

					if(!await TryLoadAndUpdateLoadingProgress(_settingsUri, requestOptions))
						throw new Exception("Settings server is not reachable.");
				}
				// Unauthorized retrieval.
				else
				{
					_resolvedUris = null;
					var stored = _settingsManager.GetSettingsResolvedUris().ToList();
					var resolvedUris = GetSettingsResolvedUris().ToList();

					// Endpoints count as changed when no URI is known, when the counts differ, or
					// when any stored URI is missing from the resolver's current list.
					var haveChanges = _settingsUri == null
							|| stored.Count != resolvedUris.Count
							|| stored.Any(u => !resolvedUris.Contains(u, StringComparer.OrdinalIgnoreCase));

					// Even if nothing changed, the known URI is still tried. If that request
					// fails, the candidates are tried instead.
					if(!haveChanges)
						haveChanges = !await TryLoadAndUpdateLoadingProgress(_settingsUri, requestOptions);

					if(haveChanges)
					{
						// Cleanup cached variants and try load new ones.
						_settingsUri = null;
						_resolvedUris = resolvedUris;
						if(!await TryLoadVariants(_resolvedUris, requestOptions))
						{
							throw new Exception("Loading settings failed on all possible endpoints...");
						}
					}
				}

				// Each pass through the loop follows one redirect. The counter permits ten hops;
				// the eleventh throws.
				var loopGuard = 10;
				while(ReloadAdvised)
				{
					if(--loopGuard < 0)
						throw new Exception("Loading settings detected a loop-redirect!");

					var baseSettings = this.GetAppSettings<BaseSettings>();
					var uri = GetUri(baseSettings.SettingsUri);

					if(!await TryLoadAndUpdateLoadingProgress(uri, requestOptions, false))
					{
						// A redirect target that cannot be reached is accepted silently unless
						// `SettingsHopMustBeResolved` requires it to be reached.
						if(!baseSettings.SettingsHopMustBeResolved)
						{
							_settingsUri = uri;
							return;
						}

						throw new Exception("Current settings server redirected to new one which is not reachable!");
					}

					_settingsUri = uri;
				}
			}
			catch
			{
				_settingsUri = null;
				_requestOptions = null;
				throw;
			}
		}

		public async Task Refresh(IOptions options = null, CancellationToken cancellation = default)
		{
			await Load(options, cancellation);
		}
		#endregion

		#region ISettingsPersistor

		public bool HasChanges => RawSettingsHasChanges();

		/// <summary>
		/// This does nothing when no new JSON is pending.
		/// </summary>
		public Task Persist(CancellationToken cancellation = default)
		{
			if(!HasChanges)
				return TaskEx.Completed;
			return PersistChanges();
		}

		public Task Persist(Type type, CancellationToken cancellation = default) => TaskEx.Completed;
		#endregion

		#region IMergePolicy

		/// <summary>
		/// Properties marked `ExternalConfiguration` use the default merge. Every other property
		/// keeps the left-hand value.
		/// </summary>
		object IMergePolicy.GetMergedValue(PropertyInfo property,
			object leftHandValue, object rightHandValue)
		{
			if(property.GetCustomAttribute<ExternalConfigurationAttribute>() != null)
			{
				return MergePolicy.Default.GetMergedValue(property, leftHandValue, rightHandValue);
			}
			return leftHandValue;
		}
		#endregion
	}
}

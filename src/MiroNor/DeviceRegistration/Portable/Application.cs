/*
 * Wires the device-registration module into the service container and ties re-registration to app
 * events. RegisterServices adds factories that build the registrar, sender, registration client,
 * uploaders, diagnostic handler and state provider from one another, and it extends the
 * authorization service with the registrar. Initialize subscribes the PNS token provider, adds
 * registration headers to the web API client, hooks Wi-Fi changes and wires start, stop, pause,
 * resume and ping triggers; Shutdown removes the provider and Wi-Fi hooks. The registrar and
 * lifetime captured in Initialize are shared state that TryRegister reads. AppStateProvider saves
 * each new PNS token in settings and reports it as app state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Diagnostic;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Parameters;
using MiroNor.Common.Timing;
using MiroNor.DeviceRegistration.API.Common.Device;
using MiroNor.DeviceRegistration.API.Runtime.Device;
using MiroNor.DeviceRegistration.Common;
using MiroNor.DeviceRegistration.Portable.Diagnostic;
using MiroNor.DeviceRegistration.Portable.Extensions;
using MiroNor.DeviceRegistration.Portable.Resources;

namespace MiroNor.DeviceRegistration.Portable;

public class Application : IAppDefinition
{
	public string ApplicationKey => "DR";

	/// <summary>
	/// Built once, when the type is first used, from a new Application that becomes the setup's
	/// Definition.
	/// </summary>
	public static IAppSetup Setup { get; } = new AppSetup(new Application());

	private class AppSetup: IAppSetup
	{
		/// <summary>
		/// Both stay null until Initialize assigns them, which happens before
		/// SetupRegistrationTriggers subscribes anything that reads them.
		/// </summary>
		IDeviceRegistrar _deviceRegistrar;
		IAppLifetime _appLifetime;

		public IEnumerable<Type> RequiredServices { get; } = new[]
		{
			typeof(IAppDefinition),
			typeof(IAppVersion),
			typeof(IBackgroundThread),
			typeof(IDeviceManager),
			typeof(ILogging),
			typeof(IWebApiClient),
			typeof(IBaseSettings),
			typeof(ISettingsManager),
			typeof(ISettingsStore),
			typeof(IAppStateRegistrations),
			typeof(DiagnosticRequestHandler),
			typeof(ISystemNotificationsChannel),
			typeof(ModuleAssets),
			typeof(IClock),
			typeof(INotificationsChannel),
			typeof(MiroNor.DeviceRegistration.Common.ISettings),
			typeof(IUIThread),
			typeof(IDeviceRegistrar),
			typeof(IAppLifetime),
			typeof(IDeviceRegistrationSender),
			typeof(IWifiManager),
			typeof(IAppControl)
		};

		public IEnumerable<Type> DemandedServices { get; } = new[]
		{
			typeof(IPnsRegistrar),
			typeof(IFileManager),
			typeof(AppStateProvider)
		};

		public AppSetup(IAppDefinition appDefinition)
		{
			Definition = appDefinition;
		}

		public IAppDefinition Definition { get; }

		public Task RegisterServices(IServiceContainerBuilder builder)
		{
			// The only service registered as a prebuilt instance; every other registration here is
			// a factory taking the resolver f.
			builder.RegisterService<ModuleAssets>(new ModuleAssets());
			builder.RegisterService<IAppStateRegistrations>(f => new AppStateRegistrations());
			// IRegistrar resolves to whatever IDeviceRegistrar resolves to. As in most factories
			// here, each handle from GetService is wrapped in using and only its Instance leaves
			// the block.
			builder.RegisterService<IRegistrar>(f =>
			{
				using (var deviceRegistrar = f.GetService<IDeviceRegistrar>())
				{
					return deviceRegistrar.Instance;
				}
			});

			builder.RegisterService<IDeviceRegistration>(f =>
			{
				using (var client = f.GetService<IRegistrationService>())
				{
					return new DeviceRegistration(client.Instance);
				}
			});

			// New returns null when no IPnsRegistrar resolves, so Initialize and Shutdown reach
			// this service only through ?.
			builder.RegisterService<AppStateProvider>(f =>
			{
				using (
					var pnsRegistrar = f.GetService<IPnsRegistrar>())
				using (var deviceRegistrar = f.GetService<IDeviceRegistrar>())
				using (var appStateRegistrations = f.GetService<IAppStateRegistrations>())
				using (var settingsManager = f.GetService<ISettingsManager>())
				{
					return AppStateProvider.New(pnsRegistrar.Instance, deviceRegistrar.Instance, appStateRegistrations.Instance,
						settingsManager.Instance);
				}
			});

			builder.RegisterService<ILogsUploader>(f =>
			{
				using (
					var registrationService = f.GetService<IRegistrationService>())
				using (var fileManager = f.GetService<IFileManager>())
				using (var appLifetime = f.GetService<IAppLifetime>())
				using (var clock = f.GetService<IClock>())
				{
					return new LogsUploader(registrationService.Instance, fileManager.Instance, appLifetime.Instance, clock.Instance);
				}
			});

			builder.RegisterService<ISettingsUploader>(f =>
			{
				using (
					var registrationService = f.GetService<IRegistrationService>())
				using (var notificationsChannel = f.GetService<INotificationsChannel>())
				{
					// The Select is deferred: each IAppSettings handle has its Instance read and
					// is disposed only when SettingsUploader enumerates the sequence, and again on
					// every enumeration.
					return new SettingsUploader(registrationService.Instance, notificationsChannel.Instance,
						f.GetServicesOfType<IAppSettings>().Select(s => { using (s) return s.Instance; }));
				}
			});

			// Resolving this handler pulls in both uploader factories above, which in turn need
			// the registration client, file manager, lifetime and clock.
			builder.RegisterService<DiagnosticRequestHandler>(f =>
			{
				using (
					var logUploader = f.GetService<ILogsUploader>())
				using (var settingsUploader = f.GetService<ISettingsUploader>())
				using (var logging = f.GetService<ILogging>())
				using (var backgroundThread = f.GetService<IBackgroundThread>())
				using (var moduleAssets = f.GetService<ModuleAssets>())
				{
					return new DiagnosticRequestHandler(logUploader.Instance, settingsUploader.Instance, logging.Instance,
						backgroundThread.Instance, moduleAssets.Instance);
				}
			});

			// Decorates the already registered authorization service: the container passes in the
			// existing instance and keeps whatever WithRegistration returns for the registrar.
			builder.ExtendService<IAuthorizationService>((f, service) =>
			{
				using (var deviceRegistrar = f.GetService<IDeviceRegistrar>())
				{
					var registrar = deviceRegistrar.Instance;
					return service.WithRegistration(registrar);
				}
			});

			// Registration settings used by the registrar, sender, client, connection monitor,
			// status info and Initialize, built from the settings store and settings manager.
			builder.RegisterService<MiroNor.DeviceRegistration.Common.ISettings>(f =>
			{
				using (
					var settingsStore = f.GetService<ISettingsStore>())
				using (var settingsManager = f.GetService<ISettingsManager>()
				)
				{
					return new Settings(settingsStore.Instance, settingsManager.Instance);
				}
			});

			// Eleven instances go into the registrar; IRegistrar, the authorization extension, the
			// sender, the connection monitor, the status info and Initialize all reach it through
			// IDeviceRegistrar.
			builder.RegisterService<IDeviceRegistrar>(f =>
			{
				using (
					var deviceRegistration = f.GetService<IDeviceRegistration>())
				using (var deviceManager = f.GetService<IDeviceManager>())
				using (var appDefinition = f.GetService<IAppDefinition>())
				using (var appVersion = f.GetService<IAppVersion>())
				using (var settings = f.GetService<MiroNor.DeviceRegistration.Common.ISettings>())
				using (var baseSettings = f.GetService<IBaseSettings>())
				using (var backgroundThread = f.GetService<IBackgroundThread>())
				using (var logging = f.GetService<ILogging>())
				using (var settingsManager = f.GetService<ISettingsManager>())
				using (var appStateRegistrations = f.GetService<IAppStateRegistrations>())
				using (var clock = f.GetService<IClock>())
				using (var appLifetime = f.GetService<IAppLifetime>()
				)
				{
					return new DeviceRegistrar(deviceRegistration.Instance, deviceManager.Instance, appDefinition.Instance,
						appVersion.Instance,
						settings.Instance, baseSettings.Instance, backgroundThread.Instance, logging.Instance, settingsManager.Instance,
						appStateRegistrations.Instance, clock.Instance);
				}
			});

			builder.RegisterService<IDeviceRegistrationSender>(f =>
			{
				using (
					var deviceRegistrar = f.GetService<IDeviceRegistrar>())
				using (var clock = f.GetService<IClock>())
				using (var settings = f.GetService<MiroNor.DeviceRegistration.Common.ISettings>())
				using (var notificationsChannel = f.GetService<INotificationsChannel>()
				)
				{
					return new DeviceRegistrationSender(deviceRegistrar.Instance, clock.Instance,
						settings.Instance, notificationsChannel.Instance);
				}
			});

			// IDeviceRegistration and both uploaders talk to the server through this client.
			builder.RegisterService<IRegistrationService>(f =>
			{
				using (
					var webApiClient = f.GetService<IWebApiClient>())
				using (var settings = f.GetService<MiroNor.DeviceRegistration.Common.ISettings>()
				)
				{
					return new Client(webApiClient.Instance, settings.Instance,
						new RequestOptions {RaiseFailedEvent = false});
				}
			});

			builder.RegisterService<IConnectionMonitor>(f =>
				new ConnectionMonitor(
					f.GetService<IDeviceRegistrationSender>().Instance,
					f.GetService<IWifiManager>().Instance,
					f.GetService<MiroNor.DeviceRegistration.Common.ISettings>().Instance,
					f.GetService<IAppControl>().Instance,
					f.GetService<INotificationsChannel>().Instance,
					f.GetService<IDeviceRegistrar>().Instance,
					f.GetService<ILogging>().Instance,
					f.GetService<IClock>().Instance
				));
			
			builder.RegisterService<AppStatusNotificationInfo>(f =>
			{
				using
				(
					var deviceRegistrar = f.GetService<IDeviceRegistrar>())
				using (var registrationSender = f.GetService<IDeviceRegistrationSender>())
				using (var settings = f.GetService<MiroNor.DeviceRegistration.Common.ISettings>())
				using (var clock = f.GetService<IClock>()
				)
				{
					return new AppStatusNotificationInfo(deviceRegistrar.Instance, registrationSender.Instance,
						settings.Instance, clock.Instance);
				}
			});

			// All registration here is synchronous, so a completed task is returned.
			return Task.CompletedTask;
		}

		public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default)
		{
			using (var appStateProvider = serviceLocator.GetService<AppStateProvider>())
			using (
				var settings = serviceLocator.GetService<MiroNor.DeviceRegistration.Common.ISettings>())
			using (var wifiManager = serviceLocator.GetService<IWifiManager>())
			using (var appControl = serviceLocator.GetService<IAppControl>())
			using (var deviceRegistrar = serviceLocator.GetService<IDeviceRegistrar>())
			using (var appLifetime = serviceLocator.GetService<IAppLifetime>())
			using (var pnsReceiver = serviceLocator.GetService<IPnsReceiver>()
			)
			{
				// Subscribing the provider first means token updates from here on are saved.
				appStateProvider.Instance?.Initialize();
				AddDeviceRegistrationTokenToWebApiClient(serviceLocator, settings.Instance);
				// Shutdown removes this same method group; delegates with the same target and
				// method compare equal, so the removal matches.
				wifiManager.Instance.StateChanged += OnWifiStateChanged;
				// Captured before the triggers are wired, because TryRegister reads both fields
				// once pause or resume fires.
				_deviceRegistrar = deviceRegistrar.Instance;
				_appLifetime = appLifetime.Instance;
				// The ping subscription is given the concrete DeviceRegistrar, so the interface is
				// cast down with as.
				SetupRegistrationTriggers(_deviceRegistrar as DeviceRegistrar, appControl.Instance, pnsReceiver.Instance);
			}

			return Task.CompletedTask;
		}

		public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default)
		{
			using (var appStateProvider = serviceLocator.GetService<AppStateProvider>())
			using (var wifiManager = serviceLocator.GetService<IWifiManager>())
			{
				appStateProvider.Instance?.Shutdown();
				wifiManager.Instance.StateChanged -= OnWifiStateChanged;
			}
			return Task.CompletedTask;
		}

		void SetupRegistrationTriggers(DeviceRegistrar deviceRegistrar, IAppControl appControl, IPnsReceiver pnsReceiver)
		{
			_appLifetime.Started += OnApplicationStarted;
			_appLifetime.Stopped += OnApplicationStopped;

			void OnApplicationStopped()
			{
				// Removing a handler that was never added has no effect on C# events, so this runs
				// harmlessly when nothing is subscribed yet.
				pnsReceiver?.Unregister(PnsTypes.Ping, deviceRegistrar);

				if (appControl is {})
				{
					// Each TryRegister method group makes a new delegate, but it equals the one
					// added earlier, so the removal matches.
					appControl.OnPause -= TryRegister;
					appControl.OnResume -= TryRegister;
				}
			}

			void OnApplicationStarted()
			{
				// Clearing first keeps a repeated Started from stacking handlers: after two
				// Started events OnPause still holds TryRegister once, not twice.
				OnApplicationStopped();
				pnsReceiver?.Register(PnsTypes.Ping, deviceRegistrar);

				if (appControl is {})
				{
					appControl.OnPause += TryRegister;
					appControl.OnResume += TryRegister;
				}
			}
		}

		/// <summary>
		/// Chains three extension calls on the shared client; settings arrive from Initialize
		/// instead of being resolved here.
		/// </summary>
		static void AddDeviceRegistrationTokenToWebApiClient(IServiceLocator locator, MiroNor.DeviceRegistration.Common.ISettings settings)
		{
			using (
				var dr = locator.GetService<IDeviceRegistrar>())
			using (var client = locator.GetService<IWebApiClient>())
			using (var deviceManager = locator.GetService<IDeviceManager>()
			)
			{
				client.Instance
					.WithDeviceRegistrationToken(dr.Instance)
					.WithDeviceIdHeader(deviceManager.Instance)
					.WithDeviceRegistrationIdHeader(settings);
			}
		}

		/// <summary>
		/// Runs on each Wi-Fi change and resolves services from the static ServiceLocator at that
		/// moment instead of using captured instances. Disconnected touches the lost-connection
		/// notification; every other state schedules the next registration after
		/// LostRegistrationRestoreInterval.
		/// </summary>
		void OnWifiStateChanged(WifiState state)
		{
			var serviceLocator = ServiceLocator.Instance;
			if (state == WifiState.Disconnected)
			{
				using (var notifier = serviceLocator.GetService<INotificationsChannel>())
				{
					notifier.Instance.TryResolve(NotificationTypes.RegistrationLostConnection).Touch();
				}
			}
			else
			{
				using (var registrationSender = serviceLocator.GetService<IDeviceRegistrationSender>())
				using (var settings = serviceLocator.GetService<MiroNor.DeviceRegistration.Common.ISettings>())
				{
					registrationSender.Instance.ScheduleNextRegistration(
						settings.Instance.LostRegistrationRestoreInterval);
				}
			}
		}

		/// <summary>
		/// Pause or resume while the lifetime reports not started returns a completed task without
		/// registering; otherwise the registrar's own task is returned, so its outcome reaches the
		/// event's caller.
		/// </summary>
		Task TryRegister()
		{
			if (!_appLifetime.IsStarted)
			{
				return Task.CompletedTask;
			}
			return _deviceRegistrar.TryRegisterAsync();
		}
	}

	/// <summary>
	/// Publishes the latest PNS token as app state and asks for re-registration when a new one
	/// arrives; Initialize and Shutdown attach and detach it from both the registrations set and
	/// the token event.
	/// </summary>
	class AppStateProvider : IAppStateProvider
	{
		/// <summary>
		/// Serves as both the settings key the token is saved under and the app-state key it is
		/// reported under.
		/// </summary>
		const string PnsRegistrationTokenKey = "PnsRegistrationToken";
		readonly IAppStateRegistrations _appStateRegistrations;
		readonly ISettingsManager _settingsManager;
		readonly IPnsRegistrar _pnsRegistrar;
		readonly IDeviceRegistrar _deviceRegistrar;

		/// <summary>
		/// Private, so instances come only from New.
		/// </summary>
		AppStateProvider(IPnsRegistrar pnsRegistrar, IDeviceRegistrar deviceRegistrar, IAppStateRegistrations appStateRegistrations,
			ISettingsManager settingsManager)
		{
			_appStateRegistrations = appStateRegistrations;
			_settingsManager = settingsManager;
			_pnsRegistrar = pnsRegistrar;
			_deviceRegistrar = deviceRegistrar;
		}

		public void Shutdown()
		{
			_appStateRegistrations.Unregister(this);
			_pnsRegistrar.TokenReceived -= PnsRegistrationTokenUpdated;
		}

		public void Initialize()
		{
			_appStateRegistrations.Register(this);
			_pnsRegistrar.TokenReceived += PnsRegistrationTokenUpdated;
		}

		void PnsRegistrationTokenUpdated(string token)
		{
			// The update delegate ignores the stored value, so a new token always overwrites the
			// old one; saving first means GetAppState returns the new token by the time
			// TryRegister runs.
			_settingsManager.AddOrUpdate(PnsRegistrationTokenKey, token, (k, v) => token);
			_deviceRegistrar.TryRegister();
		}

		/// <summary>
		/// The detailed flag is ignored. A null, empty or whitespace-only token yields nothing;
		/// otherwise exactly one string pair is yielded.
		/// </summary>
		public IEnumerable<KeyValuePair<string, ITypedValue>> GetAppState(bool detailed = false)
		{
			var pnsRegistrationToken = _settingsManager.GetOrDefault<string>(PnsRegistrationTokenKey);
			if (!string.IsNullOrWhiteSpace(pnsRegistrationToken))
			{
				yield return new KeyValuePair<string, ITypedValue>(PnsRegistrationTokenKey,
					new SimpleTypedValue(ValueTypes.String, pnsRegistrationToken));
			}
		}

		public static AppStateProvider New(IPnsRegistrar pnsRegistrar, IDeviceRegistrar deviceRegistrar,
			IAppStateRegistrations appStateRegistrations,
			ISettingsManager settingsManager)
		{
			// A null result here becomes the registered AppStateProvider; the other arguments are
			// not checked.
			if (pnsRegistrar == null)
			{
				return null;
			}
			return new AppStateProvider(pnsRegistrar, deviceRegistrar, appStateRegistrations, settingsManager);
		}
	}
}

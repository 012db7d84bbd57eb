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
using MiroNor.Common.Device.Internal;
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

	public static IAppSetup Setup { get; } = new AppSetup(new Application());

	private class AppSetup: IAppSetup
	{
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
			builder.RegisterService<ModuleAssets>(new ModuleAssets());
			builder.RegisterService<IAppStateRegistrations>(f => new AppStateRegistrations());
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

			builder.RegisterService<AppStateProvider>(f =>
			{
				using (
					var pnsRegistrar = f.GetService<IPnsRegistrar>(),
						deviceRegistrar = f.GetService<IDeviceRegistrar>(),
						appStateRegistrations = f.GetService<IAppStateRegistrations>(),
						settingsManager = f.GetService<ISettingsManager>())
				{
					return AppStateProvider.New(pnsRegistrar.Instance, deviceRegistrar.Instance, appStateRegistrations.Instance,
						settingsManager.Instance);
				}
			});

			builder.RegisterService<ILogsUploader>(f =>
			{
				using (
					var registrationService = f.GetService<IRegistrationService>(),
						fileManager = f.GetService<IFileManager>(),
						appLifetime = f.GetService<IAppLifetime>(),
						clock = f.GetService<IClock>())
				{
					return new LogsUploader(registrationService.Instance, fileManager.Instance, appLifetime.Instance, clock.Instance);
				}
			});

			builder.RegisterService<ISettingsUploader>(f =>
			{
				using (
					var registrationService = f.GetService<IRegistrationService>(),
						notificationsChannel = f.GetService<INotificationsChannel>())
				{
					return new SettingsUploader(registrationService.Instance, notificationsChannel.Instance,
						f.GetServicesOfType<IAppSettings>().Select(s => { using (s) return s.Instance; }));
				}
			});

			builder.RegisterService<DiagnosticRequestHandler>(f =>
			{
				using (
					var logUploader = f.GetService<ILogsUploader>(),
						settingsUploader = f.GetService<ISettingsUploader>(),
						logging = f.GetService<ILogging>(),
						backgroundThread = f.GetService<IBackgroundThread>(),
						moduleAssets = f.GetService<ModuleAssets>())
				{
					return new DiagnosticRequestHandler(logUploader.Instance, settingsUploader.Instance, logging.Instance,
						backgroundThread.Instance, moduleAssets.Instance);
				}
			});

			builder.ExtendService<IAuthorizationService>((f, service) =>
			{
				using (var deviceRegistrar = f.GetService<IDeviceRegistrar>())
				{
					var registrar = deviceRegistrar.Instance;
					return service.WithRegistration(registrar);
				}
			});

			builder.RegisterService<MiroNor.DeviceRegistration.Common.ISettings>(f =>
			{
				using (
					var settingsStore = f.GetService<ISettingsStore>(),
						settingsManager = f.GetService<ISettingsManager>()
				)
				{
					return new Settings(settingsStore.Instance, settingsManager.Instance);
				}
			});

			builder.RegisterService<IDeviceRegistrar>(f =>
			{
				using (
					var deviceRegistration = f.GetService<IDeviceRegistration>(),
						deviceManager = f.GetService<IDeviceManager>(),
						appDefinition = f.GetService<IAppDefinition>(),
						appVersion = f.GetService<IAppVersion>(),
						settings = f.GetService<MiroNor.DeviceRegistration.Common.ISettings>(),
						baseSettings = f.GetService<IBaseSettings>(),
						backgroundThread = f.GetService<IBackgroundThread>(),
						logging = f.GetService<ILogging>(),
						settingsManager = f.GetService<ISettingsManager>(),
						appStateRegistrations = f.GetService<IAppStateRegistrations>(),
						clock = f.GetService<IClock>(),
						appLifetime = f.GetService<IAppLifetime>()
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
					var deviceRegistrar = f.GetService<IDeviceRegistrar>(),
						clock = f.GetService<IClock>(),
						settings = f.GetService<MiroNor.DeviceRegistration.Common.ISettings>(),
						notificationsChannel = f.GetService<INotificationsChannel>()
				)
				{
					return new DeviceRegistrationSender(deviceRegistrar.Instance, clock.Instance,
						settings.Instance, notificationsChannel.Instance);
				}
			});

			builder.RegisterService<IRegistrationService>(f =>
			{
				using (
					var webApiClient = f.GetService<IWebApiClient>(),
						settings = f.GetService<MiroNor.DeviceRegistration.Common.ISettings>()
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
					var deviceRegistrar = f.GetService<IDeviceRegistrar>(),
						registrationSender = f.GetService<IDeviceRegistrationSender>(),
						settings = f.GetService<MiroNor.DeviceRegistration.Common.ISettings>(),
						clock = f.GetService<IClock>()
				)
				{
					return new AppStatusNotificationInfo(deviceRegistrar.Instance, registrationSender.Instance,
						settings.Instance, clock.Instance);
				}
			});

			return Task.CompletedTask;
		}

		public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default)
		{
			using (var appStateProvider = serviceLocator.GetService<AppStateProvider>())
			using (
				var settings = serviceLocator.GetService<MiroNor.DeviceRegistration.Common.ISettings>(),
					wifiManager = serviceLocator.GetService<IWifiManager>(),
					appControl = serviceLocator.GetService<IAppControl>(),
					deviceRegistrar = serviceLocator.GetService<IDeviceRegistrar>(),
					appLifetime = serviceLocator.GetService<IAppLifetime>(),
					pnsReceiver = serviceLocator.GetService<IPnsReceiver>()
			)
			{
				appStateProvider.Instance?.Initialize();
				AddDeviceRegistrationTokenToWebApiClient(serviceLocator, settings.Instance);
				wifiManager.Instance.StateChanged += OnWifiStateChanged;
				_deviceRegistrar = deviceRegistrar.Instance;
				_appLifetime = appLifetime.Instance;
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
				pnsReceiver?.Unregister(PnsTypes.Ping, deviceRegistrar);

				if (appControl is {})
				{
					appControl.OnPause -= TryRegister;
					appControl.OnResume -= TryRegister;
				}
			}

			void OnApplicationStarted()
			{
				OnApplicationStopped();
				pnsReceiver?.Register(PnsTypes.Ping, deviceRegistrar);

				if (appControl is {})
				{
					appControl.OnPause += TryRegister;
					appControl.OnResume += TryRegister;
				}
			}
		}

		static void AddDeviceRegistrationTokenToWebApiClient(IServiceLocator locator, MiroNor.DeviceRegistration.Common.ISettings settings)
		{
			using (
				var dr = locator.GetService<IDeviceRegistrar>(),
					client = locator.GetService<IWebApiClient>(),
					deviceManager = locator.GetService<IDeviceManager>()
			)
			{
				client.Instance
					.WithDeviceRegistrationToken(dr.Instance)
					.WithDeviceIdHeader(deviceManager.Instance)
					.WithDeviceRegistrationIdHeader(settings);
			}
		}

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

		Task TryRegister()
		{
			if (!_appLifetime.IsStarted)
			{
				return Task.CompletedTask;
			}
			return _deviceRegistrar.TryRegisterAsync();
		}
	}

	class AppStateProvider : IAppStateProvider
	{
		const string PnsRegistrationTokenKey = "PnsRegistrationToken";
		readonly IAppStateRegistrations _appStateRegistrations;
		readonly ISettingsManager _settingsManager;
		readonly IPnsRegistrar _pnsRegistrar;
		readonly IDeviceRegistrar _deviceRegistrar;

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
			_settingsManager.AddOrUpdate(PnsRegistrationTokenKey, token, (k, v) => token);
			_deviceRegistrar.TryRegister();
		}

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
			if (pnsRegistrar == null)
			{
				return null;
			}
			return new AppStateProvider(pnsRegistrar, deviceRegistrar, appStateRegistrations, settingsManager);
		}
	}
}

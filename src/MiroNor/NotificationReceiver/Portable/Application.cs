/*
 * Defines the notification receiver module for the runtime setup framework. Setup wraps a nested
 * AppSetup and makes it depend on several other module setups. Before startup it adds a hook that
 * clears stored notifications when a different user signs in. AppSetup lists the services the
 * module needs and registers factories for its data, web client, notification services, settings,
 * view model, background work and app status. Initialize then registers default settings,
 * optionally enables logging, sets the culture, subscribes to Wi-Fi changes, and registers
 * permissions, policies and an app state provider. Shutdown removes the Wi-Fi handler that
 * Initialize added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Portable.ViewModels;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Localization;
using MiroNor.Common.Log;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Notification;
using MiroNor.Common.SQLite.Async;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Timing;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Parameters;
using MiroNor.Common.ViewModels;
using MiroNor.MessageCentre.API.Common;
using MiroNor.MessageCentre.API.Runtime;
using MiroNor.MessageCentre.Common;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Portable;
using MiroNor.DeviceRegistration.API.Common.Device;
using MiroNor.DeviceRegistration.Common;
using MiroNor.DeviceRegistration.Portable;
using MiroNor.NotificationReceiver.Portable.Common;
using MiroNor.NotificationReceiver.Portable.Communication;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Resources;
using MiroNor.NotificationReceiver.Portable.Services;
using MiroNor.NotificationReceiver.Portable.Settings;
using MiroNor.NotificationReceiver.Portable.ViewModels;
using MiroNor.UI.Common.Markdown;

namespace MiroNor.NotificationReceiver.Portable
{
	/// <summary>
	/// Module definition handed to RuntimeSetup; the framework identifies it through
	/// ApplicationKey.
	/// </summary>
	public sealed class Application : IAppDefinition
	{
		public const string Key = "Notification.Receiver";
		public const string DatabaseName = "NotificationReceiver.db";
		public const string NotificationReceiverLogs = nameof(NotificationReceiverLogs);

		#region IAppDefinition members

		public string ApplicationKey => Key;

		#endregion
		#region Setup methods

		/// <summary>
		/// Builds the runtime setup: the module's own AppSetup, the setups it depends on, and a
		/// before-startup step that runs while services are still being configured.
		/// </summary>
		public static IRuntimeSetup Setup()
		{
			return RuntimeSetup
				.For(new AppSetup(new Application()))
				.DependsOn(MiroNor.Common.Application.Application.Setup)
				.DependsOn(MiroNor.Common.Configuration.Application.Setup)
				.DependsOn(UI.Common.Application.Setup)
				.DependsOn(Authorization.Portable.Application.Setup)
				.DependsOn(DeviceRegistration.Portable.Application.Setup)
                .DependsOn(Configuration.Application.Setup)
				.OnBeforeStartup(PrepareForChangedUserAsync)
				;
		}

		/// <summary>
		/// Extends how SignInByUsernameViewModel is built, so each instance the container produces
		/// carries an AfterSignedIn handler. The method only attaches that extension, so it returns
		/// a completed task.
		/// </summary>
		private static Task PrepareForChangedUserAsync(IServiceContainerBuilder builder)
		{
			// Subscribes to user changing events.
			builder.ExtendService<SignInByUsernameViewModel>((locator, viewModel) =>
			{
				viewModel.AfterSignedIn += async (e) =>
				{
					// When the same user signs in again, the stored notifications are kept; they
					// are cleared only when the account changes.
					if (!e.UserChanged) return;

					// ConfigureAwait(false) lets the rest of the handler run off the caller's
					// synchronization context.
					await locator.GetService<INotificationProvider>().Instance.ClearAsync().ConfigureAwait(false);
				};

				// The extension must return the view model to the container; here the same
				// instance comes back with its handler attached.
				return viewModel;
			});

			return Task.CompletedTask;
		}

		#endregion

        #region Markdown style

	    /// <summary>
	    /// Shared, settable styles for rendering notification markdown: the darker text colour is
	    /// for active notifications and the dark one for completed notifications.
	    /// </summary>
	    public static MarkdownStyle ActiveNotification { get; set; } = new MarkdownStyle { Color = Authorization.Portable.Colors.AuthorizationColor.TextColorDarker };
		public static MarkdownStyle CompletedNotification { get; set; } = new MarkdownStyle { Color = Authorization.Portable.Colors.AuthorizationColor.TextColorDark };

		#endregion

		/// <summary>
		/// Setup object the framework drives. It declares the required and demanded service types,
		/// then RegisterServices runs, then Initialize, and finally Shutdown.
		/// </summary>
		private class AppSetup : IAppSetup
		{
			public AppSetup(IAppDefinition appDefinition)
			{
				Definition = appDefinition;
			}

			public IAppDefinition Definition { get; }

			/// <summary>
			/// Service types this module needs the container to provide, both those it registers
			/// itself and those expected from the modules it depends on.
			/// </summary>
			public IEnumerable<Type> RequiredServices { get; } = new[]
			{
				typeof (IPermissionManager),
				typeof (IPermissions),
				typeof (IAppVersion),
				typeof (IBackgroundThread),
				typeof (ICallManager),
				typeof (IClock),
				typeof (ICultureManager),
				typeof (ILogging),
				typeof (ISQLiteConnection),
				typeof (IUIThread),
				typeof (IVolumeManager),
				typeof (IWebApiClient),
				typeof (IWifiManager),
				typeof(IBaseSettings),
				typeof(IDialogFeature),
				typeof(ISnackBarNotifier),
				typeof(INotificationsChannel),
				typeof(NotificationsListViewModel),
				typeof(IBackgroundService),
				typeof(IDeviceRegistrationSender),
				typeof(IConnectionMonitor),
				typeof(INotificationProvider),
				typeof(IDataProvider),
				typeof(INotificationChannels),
				typeof(Settings.ISettings),
				typeof(Services.INotificationService),
				typeof(NotificationListViewModel),
				typeof(IMarkdownRenderer),
				typeof(Authorization.Portable.ISettings),
				typeof(IAuthorizationService),
				typeof(AccountViewModel),
				typeof(SignInByUsernameViewModel),
				typeof(DataDiagnosticViewModel),
				typeof(IRegistrationService),
				typeof(DeviceRegistration.Common.ISettings),
				typeof(IDeviceRegistrar),
				typeof(IDeviceRegistration),
				typeof(IAppLifetime),
				typeof(ICanTriggerAppLifetime),
				typeof(IAppControl),
				typeof(IPnsRegistrar),
				typeof(IPnsReceiver),
				typeof(IAppStatusNotificationFactory),
				typeof(AppStatusNotificationManager),
			};

			public IEnumerable<Type> DemandedServices { get; } = new[]
			{
				typeof(IFileManager),
			};

			/// <summary>
			/// Only registers factories. Each lambda resolves its dependencies from the locator
			/// when it is invoked, not while these calls run.
			/// </summary>
			public Task RegisterServices(IServiceContainerBuilder builder)
			{
				RegisterAppDefinition(builder);
				RegisterDataProvider(builder);
				RegisterAppServices(builder);
				RegisterConfiguration(builder);
				RegisterViewModels(builder);
				RegisterGeneral(builder);
				RegisterAppStatus(builder);
				return TaskEx.Completed;
			}

			/// <summary>
			/// Order matters here. Factory defaults are registered first, so that the settings read
			/// by LoggingEnabling and later steps have values. The pause messages are static and
			/// set before anything else.
			/// </summary>
			public async Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default(CancellationToken))
			{
				ConfigureAppPauseConfirmations();
                ConfigureDefaultSettings(serviceLocator);

		        await LoggingEnabling(serviceLocator, cancellation);
				await SetCulture(serviceLocator, cancellation);
                await SubscribeToWifiStateChange(serviceLocator, cancellation);

				RegisterPermissionRequests(serviceLocator);
				RegisterPolicies(serviceLocator);
				RegisterAppStateProviders(serviceLocator);
			}

			/// <summary>
			/// Removes the handler that Initialize attached, so the Wi-Fi manager keeps no
			/// reference to this module after shutdown.
			/// </summary>
			public async Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default(CancellationToken))
			{
				await UnsubscribeFromWifiStateChange(serviceLocator, cancellation);
			}

			private void RegisterAppDefinition(IServiceContainerBuilder builder)
			{
				builder.RegisterService(Definition);
			}

            private static void RegisterDataProvider(IServiceContainerBuilder builder)
            {
                // The data provider stores its data through the shared SQLite connection and logs
                // through ILogging.
                builder.RegisterService<IDataProvider>(locator => new DataProvider(
                    locator.GetService<ILogging>().Instance,               
                    locator.GetService<ISQLiteConnection>().Instance));
            }

			private static void RegisterAppServices(IServiceContainerBuilder builder)
			{
				// The Message Centre client takes its address as a delegate rather than a fixed
				// value. The Lazy delays resolving ISettings until that delegate first runs, and
				// later calls reuse the same settings instance to read NotificationCentreUri.
				// RaiseFailedEvent is turned off for its requests.
				builder.RegisterService<MessageCentre.API.Common.INotificationService>(locator =>
				{
				    var settings = new Lazy<Settings.ISettings>(() => locator.GetService<Settings.ISettings>().Instance);
					return new Client(locator.GetService<IWebApiClient>().Instance
							.WithAddress(() => settings.Value.NotificationCentreUri),
						new RequestOptions {RaiseFailedEvent = false},
						false);
				});

				// Two INotificationService types are in scope, so namespaces tell them apart. This
				// app-level service wraps the Message Centre client registered just above and also
				// uses the device registration settings.
				builder.RegisterService<Services.INotificationService>(locator => new NotificationService(
					locator.GetService<ILogging>().Instance,
					locator.GetService<MessageCentre.API.Common.INotificationService>().Instance,
					locator.GetService<DeviceRegistration.Common.ISettings>().Instance));

				// Notification channels are built over the app-level notification service, along
				// with the clock, logging and app settings.
				builder.RegisterService<INotificationChannels>(locator => new NotificationChannels(
					locator.GetService<ILogging>().Instance,
					locator.GetService<IClock>().Instance,
					locator.GetService<Settings.ISettings>().Instance,
					locator.GetService<Services.INotificationService>().Instance));
			}

		    private static void RegisterConfiguration(IServiceContainerBuilder builder)
		    {
		        // App settings are read from and written to the shared ISettingsStore.
		        builder.RegisterService<Settings.ISettings>(locator => new Settings.Settings(
		            locator.GetService<ISettingsStore>().Instance));
            }

		    private static void RegisterViewModels(IServiceContainerBuilder builder)
		    {
		        // Registered under its concrete type, matching the NotificationListViewModel entry
		        // in RequiredServices.
		        builder.RegisterService(locator => new NotificationListViewModel(
		            locator.GetService<ILogging>().Instance,
                    locator.GetService<INotificationProvider>().Instance,
		            locator.GetService<IDialogFeature>().Instance));
		    }

		    private static void RegisterGeneral(IServiceContainerBuilder builder)
			{
				// The background service pulls in volume, call, connection, push registration,
				// device registration and app control services, plus the notification provider and
				// channels.
				builder.RegisterService<IBackgroundService>(locator => new BackgroundService(
					locator.GetService<ILogging>().Instance,
					locator.GetService<IBackgroundThread>().Instance,
					locator.GetService<Settings.ISettings>().Instance,
					locator.GetService<INotificationProvider>().Instance,
					locator.GetService<IVolumeManager>().Instance,
					locator.GetService<IDeviceRegistrationSender>().Instance,
					locator.GetService<IConnectionMonitor>().Instance,
					locator.GetService<ICallManager>().Instance,
					locator.GetService<IPnsRegistrar>().Instance,
					locator.GetService<IClock>().Instance,
					locator.GetService<INotificationChannels>().Instance,
					locator.GetService<IAppControl>().Instance));

				// The notification provider joins local storage (IDataProvider) with the remote
				// notification service and uses the background thread.
				builder.RegisterService<INotificationProvider>(locator => new NotificationProvider(
					locator.GetService<ILogging>().Instance,
					locator.GetService<IClock>().Instance,
					locator.GetService<Settings.ISettings>().Instance,
					locator.GetService<IDataProvider>().Instance,
					locator.GetService<Services.INotificationService>().Instance,
					locator.GetService<IBackgroundThread>().Instance));
			}

			private static void RegisterAppStatus(IServiceContainerBuilder builder)
			{
				// Each dependency wrapper is disposed once its Instance has been read. The
				// registration interval is passed as a delegate over the captured settings, so the
				// current value is read on each call. The info query is deferred: it keeps only
				// wrappers with a non-null Instance and disposes each wrapper as its Instance is
				// taken, whenever the manager enumerates it.
				builder.RegisterService<AppStatusNotificationManager>(locator =>
				{
					using (var factory = locator.GetService<IAppStatusNotificationFactory>())
					using (var lifetime = locator.GetService<IAppLifetime>())
					using (var systemNotifications = locator.GetService<ISystemNotificationsChannel>())
					using (var clock = locator.GetService<IClock>())
					using (var logging = locator.GetService<ILogging>())
					using (var drSettingsInstance = locator.GetService<DeviceRegistration.Common.ISettings>())
					{
						var drSettings = drSettingsInstance.Instance;
						return new AppStatusNotificationManager(
							locator.GetServicesOfType<IAppStatusNotificationInfo>()
								.Where(i => i.Instance != null)
								.Select(i =>
								{
									using (i)
									{
										return i.Instance;
									}
								}),
							factory.Instance,
							lifetime.Instance,
							systemNotifications.Instance,
							clock.Instance,
							logging.Instance,
							() => drSettings.RegistrationInterval);
					}
				});

				// The interface registration resolves through the concrete
				// AppStatusNotificationManager registration above, so both go through the same
				// factory.
				builder.RegisterService<IAppStatusNotificationManager>(locator =>
				{
					using (var manager = locator.GetService<AppStatusNotificationManager>())
					{
						return manager.Instance;
					}
				});
			}

			/// <summary>
			/// Hands each permission request to the permission manager. An empty collection
			/// registers nothing.
			/// </summary>
			private static void RegisterPermissionRequests(IServiceLocator serviceLocator)
			{
				var requests = serviceLocator.GetService<IPermissions>().Instance;
				var permissionManager = serviceLocator.GetService<IPermissionManager>().Instance;

				foreach (var request in requests)
				{
					permissionManager.Register(request);
				}
			}

			/// <summary>
			/// Collects the IPolicies instances from every registration of that type. The query
			/// runs only when Register enumerates it.
			/// </summary>
			private static void RegisterPolicies(IServiceLocator locator)
			{
				using (var mgr = locator.GetService<IPolicyManager>())
				{
					var availablePolicies =
						from lt in locator.GetServicesOfType<IPolicies>()
						select lt.Instance;

					mgr.Instance.Register(availablePolicies);
				}
			}

			/// <summary>
			/// Publishes the receiver's state (see NotificationReceiverAppStateProvider) to the app
			/// state registrations. Settings and the notification provider are captured once, here.
			/// </summary>
			private void RegisterAppStateProviders(IServiceLocator locator)
			{
				using (var settings = locator.GetService<Settings.ISettings>())
				using (var provider = locator.GetService<INotificationProvider>())
				using (var stateRegistrations = locator.GetService<IAppStateRegistrations>())
				{
					var settingsInstance = settings.Instance;
					var registrations = stateRegistrations.Instance;
					var notificationProvider = provider.Instance;
					var stateProvider = new NotificationReceiverAppStateProvider(settingsInstance, notificationProvider);

					registrations.Register(stateProvider);
				}
			}

            /// <summary>
            /// Factory defaults: everything that is an ActionPreference is Deny and both allowed
            /// sets are None, so logging, shown notifications and vibration stay off until the
            /// settings change. The priorities Critical, High, Normal and Low map to priority_1
            /// through priority_4 sound files, and a lost connection reuses priority_4. Active
            /// notifications are processed every 30 minutes, completed ones every 12 hours, and the
            /// volume is checked hourly.
            /// </summary>
            private static void ConfigureDefaultSettings(IServiceLocator locator)
            {
                using (var appVersion = locator.GetService<IAppVersion>())
                using (var settingsStore = locator.GetService<FactorySettingsStore>())
                {
                    var settings = new Settings.Settings
                    {
                        ApplicationVersion = appVersion.Instance.Version,

                        EnableLogging = ActionPreference.Deny,

                        AllowedReceivers = ReceiverTypes.None,
                        AllowedSenders = NotificationSenderTypes.None,

					    CommunicationPort = 5484,

                        ProcessingActiveNotificationsInterval = TimeSpan.FromMinutes(30),
                        ProcessingCompletedNotificationsInterval = TimeSpan.FromHours(12),

                        CheckingVolumeInterval = TimeSpan.FromHours(1),
                        ThresholdVolumeLevel = 0.2,
                        VolumeLevelInActiveCall = 0.75,

                        PriorityCriticalShowNotifications = ActionPreference.Deny,
                        PriorityCriticalVibrate = ActionPreference.Deny, 
                        PriorityCriticalSoundFilePath = "priority_1.wav",

                        PriorityHighShowNotifications = ActionPreference.Deny,
                        PriorityHighVibrate = ActionPreference.Deny, 
                        PriorityHighSoundFilePath = "priority_2.wav",

                        PriorityNormalShowNotifications = ActionPreference.Deny,
                        PriorityNormalVibrate = ActionPreference.Deny, 
                        PriorityNormalSoundFilePath = "priority_3.wav",

                        PriorityLowShowNotifications = ActionPreference.Deny,
                        PriorityLowVibrate = ActionPreference.Deny, 
                        PriorityLowSoundFilePath = "priority_4.wav",

                        ConnectionLostVibrate = ActionPreference.Deny,
                        ConnectionLostSoundFilePath = "priority_4.wav"
                    };

                    // Registered with the factory settings store, kept apart from the
                    // ISettingsStore that backs the live settings.
                    settingsStore.Instance.Register(settings);
                }
            }

            private static Task LoggingEnabling(IServiceLocator locator, CancellationToken cancellation)
            {
                using (var settings = locator.GetService<Settings.ISettings>())
                using (var logging = locator.GetService<ILogging>())
                {
                    // With the factory default of Deny, logging stays disabled unless
                    // EnableLogging has been changed to an allowed value.
                    if(settings.Instance.EnableLogging.IsAllowed())
                        logging.Instance.Enable();
                }

                return TaskEx.Completed;
            }

            private static Task SetCulture(IServiceLocator locator, CancellationToken cancellation)
            {
				// The cast to string picks the string overload of SetCulture for the null
				// argument.
				using (var cultureManager = locator.GetService<ICultureManager>())
					cultureManager.Instance.SetCulture((string)null);

                return TaskEx.Completed;
            }

            /// <summary>
            /// Subscribes a static method. Removing the same method group in
            /// UnsubscribeFromWifiStateChange creates an equal delegate, so the handler is removed.
            /// </summary>
            private Task SubscribeToWifiStateChange(IServiceLocator serviceLocator, CancellationToken cancellation)
            {
                using (var wifiManager = serviceLocator.GetService<IWifiManager>())
                    wifiManager.Instance.StateChanged += OnWifiStateChanged;

                return TaskEx.Completed;
            }

            private Task UnsubscribeFromWifiStateChange(IServiceLocator serviceLocator, CancellationToken cancellation)
            {
                using (var wifiManager = serviceLocator.GetService<IWifiManager>())
                    wifiManager.Instance.StateChanged -= OnWifiStateChanged;

                return TaskEx.Completed;
            }

            /// <summary>
            /// Only a change to Connected does anything. The handler has no locator parameter, so
            /// it uses the global ServiceLocator. The success message is shown only if a
            /// WiFiLostConnection notification was present, and that notification is removed first.
            /// A reconnect with no recorded loss stays silent.
            /// </summary>
            private static void OnWifiStateChanged(WifiState state)
            {
                if (state == WifiState.Connected)
                {
                    var serviceLocator = MiroNor.Common.Device.ServiceLocator.Instance;

                    using (var notificationChannelInstance = serviceLocator.GetService<INotificationsChannel>())
                    {
                        var channel = notificationChannelInstance.Instance;
                        var notification = channel.FindByType(DeviceRegistration.Portable.NotificationTypes.WiFiLostConnection);
                        if (notification != null)
                        {
                            channel.Remove(notification);
                            channel.NotifyWithMessage(Strings.Caption_WifiConnectionSucceeded);
                        }
                    }
                }
            }

            /// <summary>
            /// Turns the resource keys for the manual pause, charging pause and resume prompts into
            /// multilingual texts on AppControl's static properties.
            /// </summary>
            private void ConfigureAppPauseConfirmations()
            {
                AppControl.ManualPauseConfirmationMessage = Strings.ResourceManager.MakeMultiLingualText("Caption_PauseConfirmation", null);
                AppControl.AutoPauseConfirmationMessage = Strings.ResourceManager.MakeMultiLingualText("Caption_PauseConfirmationWhileCharging", null);
                AppControl.ResumeConfirmationMessage = Strings.ResourceManager.MakeMultiLingualText("Caption_ResumeConfirmation", null);
            }

            /// <summary>
            /// Reports the receiver's configuration and socket status as typed key/value pairs for
            /// the app state registrations.
            /// </summary>
            private class NotificationReceiverAppStateProvider : IAppStateProvider
            {
                private readonly Settings.ISettings _settings;
                private readonly INotificationProvider _notificationProvider;

                public NotificationReceiverAppStateProvider(Settings.ISettings settings, INotificationProvider notificationProvider)
                {
                    _settings = settings;
                    _notificationProvider = notificationProvider;
                }

                /// <summary>
                /// Lazy iterator. The AvailableReceivers value (the enum cast to int) is always
                /// yielded first. With no socket receiver, enumeration stops after that single
                /// pair. Otherwise it also yields the port and whether that port is available. For
                /// example, a receiver in state Open yields three pairs, and the last holds the
                /// string "True".
                /// </summary>
                public IEnumerable<KeyValuePair<string, ITypedValue>> GetAppState(bool detailed = false)
                {
					yield return new KeyValuePair<string, ITypedValue>(
						MessageCentreParameters.AvailableReceivers,
						new SimpleTypedValue(
							ValueTypes.Enum,
							(int)_settings.AllowedReceivers));

					var socketReceiver = GetSocketReceiver();
					if (socketReceiver == null) yield break;

					yield return new KeyValuePair<string, ITypedValue>(
						MessageCentreParameters.CommunicationPort,
						new SimpleTypedValue(
							ValueTypes.Int32,
							socketReceiver.Port));

					// The port counts as available only in the Closed or Open states; every other
					// socket state reports "False".
					var isCommunicationPortAvailable = (socketReceiver.State == SocketState.Closed || socketReceiver.State == SocketState.Open);
					yield return new KeyValuePair<string, ITypedValue>(
						MessageCentreParameters.IsCommunicationPortAvailable,
						new SimpleTypedValue(
							ValueTypes.Boolean,
							isCommunicationPortAvailable.ToString()));
				}

                /// <summary>
                /// Returns the first receiver that implements ISocketNotificationReceiver, or null
                /// if the provider has none.
                /// </summary>
                private ISocketNotificationReceiver GetSocketReceiver()
                {
                    return _notificationProvider.GetReceivers()
                        .FirstOrDefault(r => r is ISocketNotificationReceiver) as ISocketNotificationReceiver;
                }
            }
		}
	}
}

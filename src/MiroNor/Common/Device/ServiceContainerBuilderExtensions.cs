/*
 * Wires up the portable service registrations and runs the startup step that follows them.
 * SetupPortable registers default or no-op implementations, plus factories that build AppControl,
 * PowerManager and the pause-status info from other registered services. StartupPortable later
 * resolves every IHasNotificationTemplates service and feeds its templates into the system
 * notification channel. It then instantiates the startup dependencies. Services are resolved as
 * handles whose Instance holds the object, so callers check Instance for null.
 */
using MiroNor.Common.Configuration;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Log;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Timing;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Interfaces;

namespace MiroNor.Common.Device
{
	/// <summary>
	/// Portable services for the device layer.
	/// </summary>
	public static class ServiceContainerBuilderExtensions
	{
		/// <summary>
		/// Register services or Implementation for Android, WIN , xamarin, or others applications which inherit from Device.
		/// </summary>
		/// <returns>The service.</returns>
		/// <param name="builder">Builder.</param>
		public static IServiceContainerBuilder SetupPortable(this IServiceContainerBuilder builder)
		{
			// One AppLifetime object is registered under three service types, so the code that
			// triggers pause and resume and the code that observes the lifetime share the same
			// state.
			var appLifetime = new AppLifetime();
			builder.RegisterService<Application.IAppLifetime>(appLifetime);
			builder.RegisterService<Application.ICanTriggerAppLifetime>(appLifetime);
			builder.RegisterService<AppLifetime>(appLifetime);
			builder.RegisterService<ICallManager>(CallManager.Default);
			builder.RegisterService<IAutoAnswerCallManager>(new NullAutoAnswerCallManager());
			builder.RegisterService<IClock>(Clock.Default);
			builder.RegisterService<IAppStateRegistrations>(new AppStateRegistrations());
			builder.RegisterService<IBackgroundThread>(new BackgroundThread());
			builder.RegisterService<IRegistrar>(Registrar.Null);
			builder.RegisterService<ILogging>(Common.Log.Logging.Null);
			builder.RegisterService<INotifier>(new LoadingOverlayNotifier());
			builder.RegisterService<IPermissionManager>(NullPermissionManager.Instance);
			// The factory receives the locator, so the logger is resolved when the policy manager
			// is built, not at registration.
			builder.RegisterService<IPolicyManager>(locator => new PolicyManager(locator.GetService<ILogging>().Instance));
			builder.RegisterService<IAppControl>(
				locator =>
				{
					// Each handle is disposed as soon as its Instance has been passed on;
					// AppControl receives only the Instance values, never the handles.
					using (var baseSettings = locator.GetService<IBaseSettings>())
					using (var dialogFeature = locator.GetService<IDialogFeature>())
					using (var appLifetimeInstance = locator.GetService<IAppLifetime>())
					using (var powerManager = locator.GetService<IPowerManager>())
					using (var settingsManager = locator.GetService<ISettingsManager>())
					using (var clock = locator.GetService<IClock>())
					using (var triggerInstance = locator.GetService<ICanTriggerAppLifetime>())
					using (var logging = locator.GetService<ILogging>())
					{
						var appControl = new AppControl(
							baseSettings.Instance,
							dialogFeature.Instance,
							appLifetimeInstance.Instance,
							powerManager.Instance,
							settingsManager.Instance,
							clock.Instance,
							logging.Instance);

						// When a trigger is registered, AppControl's pause and resume events are
						// forwarded to it; with no trigger, nothing is attached here and the
						// lifetime is never told of pauses.
						var appLifetime_Trigger = triggerInstance.Instance;
						if (appLifetime_Trigger != null)
						{
							appControl.OnPause += () =>
							{
								appLifetime_Trigger.AppIsPaused();

								return Task.CompletedTask;
							};

							appControl.OnResume += () =>
							{
								appLifetime_Trigger.AppIsResumed();

								return Task.CompletedTask;
							};
						}

						return appControl;
					}
				});

			// No type argument is given, so the service type is inferred from the lambda's return
			// type, AppPauseStatusNotificationInfo.
			builder.RegisterService(
				(locator) =>
				{
					using (var appControl = locator.GetService<IAppControl>())
						return new AppPauseStatusNotificationInfo(appControl.Instance);
				});

			builder.RegisterService<IPowerManager>(locator =>
			{
				using (var logging = locator.GetService<ILogging>())
					return new PowerManager(logging.Instance);
			});

			return builder;
		}

		/// <summary>
		/// Registers notification templates and instantiates the startup dependencies.
		/// </summary>
		/// <param name="locator">Locator.</param>
		/// <param name="cancellation">Cancellation.</param>
		public static async Task StartupPortable(this MiroNor.Common.Dependencies.IServiceLocator locator, CancellationToken cancellation)
		{
			// Instance may be null, which is why every log call below uses the null-conditional
			// operator and simply skips logging.
			var logging = locator.GetService<ILogging>().Instance;
			//register notification templates
			using (var channelInstance = locator.GetService<ISystemNotificationsChannel>())
			{
				var channel = channelInstance.Instance;
				if (channel != null)
				{
					logging?.Diagnostic("Start discovering notification templates...");

					// A null handle or a null Instance is logged and skipped, so one bad provider
					// does not stop the remaining providers from registering.
					foreach (var typeInstance in locator.GetServicesOfType<IHasNotificationTemplates>())
					{
						var service = typeInstance?.Instance;
						if (service == null)
						{
							logging?.Diagnostic(
								"Found a type but its instance was null, skipping it...");

							continue;
						}

						logging?.Diagnostic(
							"Found type " + service.GetType().Name + ", registering its templates...");

						// Templates go to the channel one at a time; two providers offering three
						// and two templates produce five RegisterTemplate calls.
						foreach (var template in service.GetTemplates())
						{
							logging?.Diagnostic(
								"Registering template " + template.Key + " (type:" + service.GetType().Name);
							channel.RegisterTemplate(template);
						}
					}
				}

				else
				{
					logging?.Diagnostic("Registering templates failed as the SystemNotificationsChannel was not found!");
				}
			}
			// Runs whether or not the channel was found, so a missing channel costs only template
			// registration, not startup instantiation.
			MiroNor.Common.Dependencies.StartupExtensions.InstantiateDependenciesAtStartup(locator);
		}



	}
}

/*
 * Defines the common module for the app host. Its setup object lists the services it needs and
 * exposes Initialize, RegisterServices and Shutdown. Initialize registers a provider that reports
 * network, battery, culture, OS and pause state, subscribes pause and resume handlers to
 * notification responses, and sets the shared XSLT settings. Shutdown removes those handlers
 * again. The response handlers resolve IAppControl through the global ServiceLocator and ask the
 * notification manager to refresh once the request has finished.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Xsl;
using MiroNor.Common.Device;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Extensions;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Notification;
using MiroNor.Common.Resources;
using MiroNor.Common.Xml;

namespace MiroNor.Common.Application
{
    public sealed class Application : IAppDefinition
    {
        public const string Key = "Commmon";

        public string ApplicationKey => Key;

        /// <summary>
        /// Single static setup instance wrapping a new Application definition.
        /// </summary>
        public static IAppSetup Setup { get; } = new AppSetup(new Application());

        private class AppSetup : IAppSetup
        {
            public IEnumerable<Type> RequiredServices { get; } = new[]
            {
                typeof(IAppStateRegistrations),
                typeof(IPowerManager),
                typeof(IWifiManager),
            };

            public IEnumerable<Type> DemandedServices { get; } = new[]
            {
                typeof(IShortcutManager),
                typeof(IAppControl),
                typeof(ICanTriggerAppLifetime),
                typeof(IAppStatusNotificationManager),
            };

            public AppSetup(IAppDefinition appDefinition)
            {
                Definition = appDefinition;
            }

            public IAppDefinition Definition { get; }

            public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                RegisterAppStateProvider(serviceLocator);
                InitializeAppStatusResponseHandler();

                // XsltSettings(false, false) turns off both the XSLT document() function and
                // embedded script.
                Xsl.Settings = new XsltSettings(false, false);

                return TaskEx.Completed;
            }

            public Task RegisterServices(IServiceContainerBuilder builder)
            {
                builder.SetupPortable();

                return TaskEx.Completed;
            }

            public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                ShutdownAppStatusResponseHandler();

                return TaskEx.Completed;
            }

            /// <summary>
            /// The service handles are disposed when the using block ends. The provider keeps the
            /// instances taken from them.
            /// </summary>
            private void RegisterAppStateProvider(IServiceLocator locator)
            {
                using (var powerManager = locator.GetService<IPowerManager>())
                using (var wifiManager = locator.GetService<IWifiManager>())
                using (var appControl = locator.GetService<IAppControl>())
                using (var stateRegistrations = locator.GetService<IAppStateRegistrations>())
                {
                    var provider = new CommonStateProvider(
                        powerManager.Instance,
                        wifiManager.Instance,
                        appControl.Instance);

                    stateRegistrations.Instance.Register(provider);
                }
            }

            #region Monitoring response handling

            private void InitializeAppStatusResponseHandler()
            {
                ModuleAssets.AppStatusNotificationPauseResponseReceived += OnAppStatusNotificationPauseResponseReceived;
                ModuleAssets.AppStatusNotificationResumeResponseReceived += OnAppStatusNotificationResumeResponseReceived;
            }

            private void ShutdownAppStatusResponseHandler()
            {
                ModuleAssets.AppStatusNotificationPauseResponseReceived -= OnAppStatusNotificationPauseResponseReceived;
                ModuleAssets.AppStatusNotificationResumeResponseReceived -= OnAppStatusNotificationResumeResponseReceived;
            }

            private void OnAppStatusNotificationPauseResponseReceived(INotification notification)
            {
                var locator = ServiceLocator.Instance;
                using (var appControl = locator.GetService<IAppControl>())
                using (var appStatusNotificationManager = locator.GetService<IAppStatusNotificationManager>())
                {
                    IAppControl appC = appControl.Instance;
                    IAppStatusNotificationManager appStatusNotifyManager = appStatusNotificationManager.Instance;

                    if (appC is null)
                    {
                        return;
                    }

                    // A null trigger becomes "manual", so the request follows the user path:
                    // manual-pause check, before-pause checks and confirmation.
                    appC.TryPauseAsync(null).ContinueWith(t =>
                    {
                        // Runs when the request finishes, whether it succeeded, was refused or
                        // faulted, so the status notification is refreshed in every case.
                        appStatusNotifyManager?.UpdateNow();
                    });
                };
            }

            private void OnAppStatusNotificationResumeResponseReceived(INotification notification)
            {
                var locator = ServiceLocator.Instance;
                using (var appControl = locator.GetService<IAppControl>())
                using (var appStatusNotificationManager = locator.GetService<IAppStatusNotificationManager>())
                {
                    IAppControl appC = appControl.Instance;
                    IAppStatusNotificationManager appStatusNotifyManager = appStatusNotificationManager.Instance;

                    if (appC is null)
                    {
                        return;
                    }

                    // A null trigger becomes "manual", which may resume regardless of which
                    // trigger caused the pause, after the user confirms.
                    appC.TryResumeAsync(null).ContinueWith(t =>
                    {
                        appStatusNotifyManager?.UpdateNow();
                    });
                };
            }

            #endregion
            
            #region AppStateConfigureFeature

            private class CommonStateProvider : IAppStateProvider
            {
                private readonly IPowerManager _powerManager;
                private readonly IWifiManager _wifiManager;
                private readonly IAppControl _appControl;

                public CommonStateProvider(IPowerManager powerManager, IWifiManager wifiManager, IAppControl appControl)
                {
                    _powerManager = powerManager;
                    _wifiManager = wifiManager;
                    _appControl = appControl;
                }

                /// <summary>
                /// Lazy iterator, so every value is read when the sequence is enumerated.
                /// </summary>
                public IEnumerable<KeyValuePair<string, Parameters.ITypedValue>> GetAppState(bool detailed = false)
                {
                    var info = _wifiManager.GetConnectionInfo();
                    var ip = info?.IPv4;
                    // The IP entry is left out when no connection info or address is available.
                    if (!string.IsNullOrWhiteSpace(ip))
                        yield return new KeyValuePair<string, Parameters.ITypedValue>("LocalIpAddress"
                            , new Parameters.SimpleTypedValue(Parameters.ValueTypes.IpV4Address, ip));

                    yield return new KeyValuePair<string, Parameters.ITypedValue>("BatteryLevel"
                        , Parameters.TypedValue.New<decimal>(Parameters.ValueTypes.Decimal, (decimal)_powerManager.GetBatteryLevel()));

                    yield return new KeyValuePair<string, Parameters.ITypedValue>("IsChargerConnected"
                        , new Parameters.SimpleTypedValue(Parameters.ValueTypes.Boolean, _powerManager.IsPlugged()));

                    yield return new KeyValuePair<string, Parameters.ITypedValue>("Language"
                        , new Parameters.SimpleTypedValue(Parameters.ValueTypes.String, CultureInfo.CurrentCulture.Name));
                    yield return new KeyValuePair<string, Parameters.ITypedValue>("OperatingSystemVersion"
                        , new Parameters.SimpleTypedValue(Parameters.ValueTypes.String, Xamarin.Essentials.DeviceInfo.Version.ToString()));
                    // Connection profiles joined with "|", for example "WiFi|Cellular"; the string
                    // is empty when there are none.
                    yield return new KeyValuePair<string, Parameters.ITypedValue>("Network"
                        , new Parameters.SimpleTypedValue(Parameters.ValueTypes.String, string.Join("|", Xamarin.Essentials.Connectivity.ConnectionProfiles)));

                    yield return new KeyValuePair<string, Parameters.ITypedValue>("IsPaused"
                        , new Parameters.SimpleTypedValue(Parameters.ValueTypes.Boolean, _appControl.IsPaused));
                }
            }

            #endregion
        }
    }
}

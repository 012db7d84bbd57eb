/*
 * Runs the complete notification receiver application against in-process configuration,
 * authorization, device-registration and MessageCentre servers, all on one ServerHost. The
 * platform layer is filled with objects defined in the tests. The constructor adds the servers and
 * starts the host. StartAsync resets the service locator, builds the application set-up with
 * RegisterPlatform as its platform step, starts it and signs in; StartServiceAsync then starts the
 * background service. Tests read state through Get, Registration and Parameters, and drive Phone,
 * Wifi, Dialog and Clock directly. Dispose stops the service and the runtime, then always resets
 * the locator and releases the host, the database and its file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Portable;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Interfaces.Dialogs;
using MiroNor.Common.Localization;
using MiroNor.Common.Log;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Notifiers;
using MiroNor.Common.SQLite;
using MiroNor.Common.Test;
using MiroNor.Common.Timing;
using MiroNor.Common.ViewModels;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.Servers;
using MiroNor.Servers.Authorization;
using MiroNor.Servers.Configuration;
using MiroNor.Servers.DeviceRegistration;
using MiroNor.Servers.MessageCentre;
using MiroNor.Tests.Authorization;
using MiroNor.Tests.DeviceRegistration;
using MiroNor.Tests.Portable;
using MiroNor.Tests.TestSupport;
using Xunit;
using ISQLiteConnection = MiroNor.Common.SQLite.Async.ISQLiteConnection;

namespace MiroNor.Tests.MessageCentre
{
    /// <summary>
    /// The whole app as 022's Application.Setup() starts it (with 012, 007, 016, 025, 004 and 019) on a platform of fakes
    /// in the place of the Android one (021/008), against the four stand-in servers on one free port: signed in as
    /// alice@acme, so the configuration server's settings drive it; a test clock; SQLite on a temp file.
    /// </summary>
    internal sealed class ReceiverRuntime : IDisposable
    {
        /// <summary>
        /// Path of the SQLite file given to TempDatabase in RegisterPlatform; Dispose deletes it
        /// after closing the connection.
        /// </summary>
        private readonly string _databasePath = PortableRuntime.NewDatabasePath();
        /// <summary>
        /// Set in StartAsync and kept so that Dispose can shut the runtime down.
        /// </summary>
        private IRuntimeSetup _runtime;

        private ReceiverRuntime()
        {
            Configuration = ConfigurationServer.AddTo(Host);
            Configuration.Set("Notification.Receiver", "CommunicationPort", FreePort()); // 0 would leave the app's factory default
            AuthorizationServer.AddTo(Host, new AuthorizationServerOptions());
            // The device-registration server is kept so that Registration and Parameters can read
            // what the device stored. The MessageCentre server is given the same instance.
            Registrations = DeviceRegistrationServer.AddTo(Host);
            MessageCentreServer.AddTo(Host, Registrations);
            // Started only after all four servers are added; port 0 leaves the port choice to the
            // host.
            Host.Start(0);
        }

        /// <summary>
        /// Created by the property initializer, which runs before the constructor body, so the
        /// constructor can add servers to it.
        /// </summary>
        public ServerHost Host { get; } = new ServerHost();
        public ConfigurationServer Configuration { get; }
        public DeviceRegistrationServer Registrations { get; }

        /// <summary>The app's clock, a minute ahead of the system time that stamps arriving messages (Notification.New), so it never runs behind them.</summary>
        public TestClock Clock { get; } = new TestClock(DateTime.UtcNow.AddMinutes(1));
        public TestDialog Dialog { get; } = new TestDialog();
        public TestWifiManager Wifi { get; } = new TestWifiManager();
        public Phone Phone { get; } = new Phone();
        public RecordingLogging Log { get; } = new RecordingLogging();
        /// <summary>
        /// Set from the runtime's Start result in StartAsync and null before that; Dispose uses a
        /// null check for it.
        /// </summary>
        public IServiceLocator Locator { get; private set; }

        /// <summary>
        /// Creates a new client on each access, addressed to the MessageCentre prefix on the shared
        /// host.
        /// </summary>
        public MiroNor.MessageCentre.API.Runtime.Client Admin =>
            new MiroNor.MessageCentre.API.Runtime.Client(new WebApiClient().WithAddress(new Uri(Host.BaseAddress, MessageCentreServer.Prefix).AbsoluteUri));

        /// <summary>The server's record of this device's registration (null before it registered).</summary>
        public Registration Registration => Registrations.All().SingleOrDefault();

        /// <summary>The parameters of the stored registration, by name.</summary>
        public IDictionary<string, string> Parameters => Registration?.Parameters.ToDictionary(p => p.Name, p => p.ParameterValue?.Value?.ToString()) ?? new Dictionary<string, string>();

        /// <summary>
        /// Valid only after StartAsync has set Locator.
        /// </summary>
        public T Get<T>() where T : class => Locator.GetService<T>().Instance;

        /// <summary>Starts the app and signs in; the background service is not started yet.</summary>
        public static async Task<ReceiverRuntime> StartAsync()
        {
            // Resetting here and again in Dispose means each runtime starts with an emptied
            // locator, not one left over from an earlier test.
            ServiceLocatorReset.Reset();
            var app = new ReceiverRuntime();
            // WithPlatform supplies RegisterPlatform as the step that registers the platform
            // services the set-up resolves.
            app._runtime = global::MiroNor.NotificationReceiver.Portable.Application.Setup().WithPlatform(app.RegisterPlatform);
            // Start yields the locator the application built. The Wait bound makes a start that
            // hangs fail with a timeout instead of blocking the test.
            app.Locator = await app._runtime.Start().WaitAsync(ReceiverApp.Wait);
            app.Get<ICanTriggerAppLifetime>().AppIsStarted();
            // The sign-in string joins a user name to the host's base address without its trailing
            // slash, so sign-in goes to the servers on this host. The test fails here if sign-in
            // returns false.
            Assert.True(await app.Get<IAuthorizationService>().SignInAsync("alice@acme=>" + app.Host.BaseAddress.AbsoluteUri.TrimEnd('/')).WaitAsync(ReceiverApp.Wait));
            return app;
        }

        /// <summary>Starts the background service as the app does after sign-in; returns once the registration advertises the socket.</summary>
        public async Task<IBackgroundService> StartServiceAsync()
        {
            var service = Get<IBackgroundService>();
            await service.StartAsync().WaitAsync(ReceiverApp.Wait);
            // Parameters rebuilds its dictionary from the server's stored registration on every
            // read, so this condition sees registration updates as they arrive.
            DrRuntime.Eventually(() => Parameters.ContainsKey("mc.CommunicationPort"), "the registration advertised the socket");
            return service;
        }

        public void Dispose()
        {
            try
            {
                // Each step is bounded by Wait, and a timeout returns false and is not checked. An
                // exception from either step still reaches the finally block.
                Get<IBackgroundService>().StopAsync().Wait(ReceiverApp.Wait);
                _runtime.Shutdown().Wait(ReceiverApp.Wait);
            }
            finally
            {
                // This clean-up runs whether or not stopping threw: it resets the locator,
                // disposes the host, closes the database connection and then deletes the file.
                ServiceLocatorReset.Reset();
                Host.Dispose();
                Locator?.GetService<ISQLiteConnection>().Instance?.Dispose();
                File.Delete(_databasePath);
            }
        }

        /// <summary>
        /// Binds a listener on loopback port 0 to learn a port the OS assigns, then stops it so
        /// that port is unbound when the app later listens on it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Registers the platform services for the application set-up. Clock, Log, Dialog, Wifi and
        /// Phone are registered as the very instances the tests drive and inspect, and the rest are
        /// new objects.
        /// </summary>
        private void RegisterPlatform(IServiceContainerBuilder builder)
        {
            // One notifier is shared by both notification channels, so app and system
            // notifications reach the same object.
            var bell = new PlatformNotifier();
            builder.RegisterService<IClock>(Clock);
            builder.RegisterService<ILogging>(Log);
            builder.RegisterService<IAppVersion>(new AppVersion("1.2.0"));
            builder.RegisterService<IWebApiClient>(new WebApiClient());
            builder.RegisterService<ISQLiteProvider>(new TempDatabase(_databasePath));
            builder.RegisterService<IDialogFeature>(Dialog);
            builder.RegisterService<IWifiManager>(Wifi);
            builder.RegisterService<IPowerManager>(new FakePowerManager());
            // Phone implements seven platform interfaces and is registered once for each, so all
            // seven resolve to this same instance.
            builder.RegisterService<IDeviceManager>(Phone);
            builder.RegisterService<IDnsDiscovery>(Phone);
            builder.RegisterService<IUIThread>(Phone);
            builder.RegisterService<ITermsAndConditionsDialog>(Phone);
            builder.RegisterService<ICallManager>(Phone);
            builder.RegisterService<IVolumeManager>(Phone);
            builder.RegisterService<ICultureManager>(Phone);
            builder.RegisterService<IPermissions>(new NoPermissions());
            builder.RegisterService<ISnackBarNotifier>(new SnackBar());
            builder.RegisterService<IPnsRegistrar>(new TestPnsRegistrar());
            builder.RegisterService<IPnsReceiver>(new TestPnsReceiver());
            builder.RegisterService<INotificationsChannel>(new NotificationsChannel(bell, Clock));
            builder.RegisterService<ISystemNotificationsChannel>(new SystemNotificationsChannel(bell, Clock));
            // Built from the channel registered above, so the list shows what the app's channel
            // holds; its own logging is discarded.
            builder.RegisterService(l => new NotificationsListViewModel(Logging.Null, l.GetService<INotificationsChannel>().Instance, Phone));
            // Reads IBaseSettings from the locator when the factory is built, because this class
            // does not register it.
            builder.RegisterService<IAppStatusNotificationFactory>(l => new StatusFactory(l.GetService<IBaseSettings>().Instance));
        }

        private sealed class NoPermissions : PermissionsBase
        {
        }

        /// <summary>
        /// Builds a Status from the status info and settings, completing synchronously.
        /// </summary>
        private sealed class StatusFactory : AppStatusNotificationFactory
        {
            private readonly IBaseSettings _settings;
            public StatusFactory(IBaseSettings settings) => _settings = settings;
            protected override Task<AppStatusNotification> GetNotificationAsync(IAppStatusNotificationInfo[] info) => Task.FromResult<AppStatusNotification>(new Status(info, _settings));
        }

        private sealed class Status : AppStatusNotification
        {
            public Status(IAppStatusNotificationInfo[] info, IBaseSettings settings) : base(info, settings)
            {
            }
        }
    }

    /// <summary>The phone's platform services (021/008 on Android): the device, calls (<see cref="Call"/>) and the ringer volume.</summary>
    internal sealed class Phone : IDeviceManager, IDnsDiscovery, IUIThread, ITermsAndConditionsDialog, ICallManager, IVolumeManager, ICultureManager
    {
        /// <summary>
        /// A public volatile field, so a test thread can change it while the app reads it through
        /// the explicit IVolumeManager property.
        /// </summary>
        public volatile bool VolumeCanBeChanged = true;
        /// <summary>
        /// Starts at 0.1. Turn changes it and raises VolumeChanged, while SetVolume changes it
        /// without raising the event.
        /// </summary>
        private double _volume = 0.1;

        public event Action<ICallInfo> CallStateChanged;
        public event Action<double> VolumeChanged;

        public string Name => "test phone";
        public OperatingSystems Platform => OperatingSystems.Android;
        public string GetId() => "phone-1";
        public NetworkType GetConnectedNetworkType() => NetworkType.WiFi;
        public string GetHostName(string name) => null;
        /// <summary>
        /// Runs the action on the thread pool instead of a UI thread and returns before the action
        /// finishes.
        /// </summary>
        public void Run(Action action) => Task.Run(action);
        /// <summary>
        /// Throws, so a test fails if the app tries to show terms and conditions.
        /// </summary>
        public void Show(ConfirmationDialogOptions options) => throw new InvalidOperationException("no terms dialog is expected");

        /// <summary>
        /// Raises CallStateChanged with a new call info for the given state; nothing happens when
        /// there is no subscriber.
        /// </summary>
        public void Call(CallState state) => CallStateChanged?.Invoke(new CallInfo(state));
        /// <summary>
        /// Answering always reports failure, so the app cannot pick up a ringing call.
        /// </summary>
        public Task<bool> TryAnswerRingingCall(bool onSpeaker) => Task.FromResult(false);

        /// <summary>The user turns the ringer volume to <paramref name="volume"/>.</summary>
        public void Turn(double volume)
        {
            _volume = volume;
            VolumeChanged?.Invoke(volume);
        }

        /// <summary>
        /// Maps the interface property onto the public field.
        /// </summary>
        bool IVolumeManager.VolumeCanBeChanged => VolumeCanBeChanged;
        public double GetVolume() => _volume;
        public void SetVolume(double value) => _volume = value;
        /// <summary>
        /// Reports success without changing any state.
        /// </summary>
        public Task<bool> TrySetNormalRingerMode(CancellationToken token) => Task.FromResult(true);
        public void Dispose() { }

        public void SetCulture(string defaultNetLanguage = null) { }
        public void SetCulture(CultureInfo cultureInfo) { }
        /// <summary>
        /// The culture setters do nothing, and both lookups return the invariant culture regardless
        /// of the arguments.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo(string defaultNetLanguage = null) => CultureInfo.InvariantCulture;
        public CultureInfo GetCultureInfo(string language, string defaultNetLanguage = null) => CultureInfo.InvariantCulture;

        private sealed class CallInfo : ICallInfo
        {
            public CallInfo(CallState state) => State = state;
            public CallState State { get; }
            public IEnumerable<string> Participants => new[] { "+4712345678" };
        }
    }
}

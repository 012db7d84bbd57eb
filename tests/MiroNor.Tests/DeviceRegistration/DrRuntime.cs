/*
 * Hosts DeviceRegistrationServer on a free port and starts the device side through RuntimeSetup,
 * with the DR setup depending on the Common and Configuration setups and the platform services
 * supplied by RegisterPlatform. StartAsync resets the process-wide service locator, builds the
 * runtime, waits for setup and signals that the app started. Dispose stops the sender and the app
 * and, even if that throws, resets the locator and disposes the host. Registration timers run on a
 * TestClock, so StartSender and Fire move them and then poll until the timer waits again. Tests
 * read the device through Settings, Files and the recording notifiers, and the server through
 * Registration and Registrations.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Device.Models;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Log;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.PushNotification;
using MiroNor.Common.Test;
using MiroNor.Common.Timing;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.DeviceRegistration.Portable;
using MiroNor.Servers;
using MiroNor.Servers.DeviceRegistration;
using MiroNor.Tests.Portable;
using MiroNor.Tests.TestSupport;
using Xunit;
using DrSettings = MiroNor.DeviceRegistration.Portable.Settings;

namespace MiroNor.Tests.DeviceRegistration
{
    /// <summary>
    /// The device registration server on a free port, and the app's side as RuntimeSetup starts 019's set-up with its
    /// dependencies (012 Common, 007 Configuration) on a platform of fakes (what 008 and the app register on the phone):
    /// settings in memory pointing at the server, a test clock for the registration timers, a Wi-Fi manager, a file
    /// manager holding log files, a PNS registrar and receiver, and notifiers that record what they show.
    /// </summary>
    internal sealed class DrRuntime : IDisposable
    {
        /// <summary>
        /// The bound for every wait here: setup, the tests' view model calls and polling.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// A loopback registration address that tests assign to make requests to the server fail.
        /// </summary>
        public const string DeadUri = "http://127.0.0.1:1/miroNor/deviceRegistration/api/1.0/registration";

        private DrRuntime()
        {
            // The host starts before RegistrationUri is built, since only then does BaseAddress
            // carry the port it took.
            Host = new ServerHost();
            Server = DeviceRegistrationServer.AddTo(Host);
            Host.Start(0);
            RegistrationUri = new Uri(Host.BaseAddress, DeviceRegistrationServer.DefaultPath + "/api/1.0/registration").AbsoluteUri;
            // These writes go to the DrSettings instance currently in Store, before setup reads
            // it; DiagnosticsTests finds MaximumRegistrationAttempts 2 in the uploaded settings.
            Settings.RegistrationUri = RegistrationUri;
            Settings.RegistrationInterval = TimeSpan.FromMinutes(1);
            Settings.LostRegistrationRestoreInterval = TimeSpan.FromSeconds(30);
            Settings.MaximumRegistrationAttempts = 2;
            Settings.ConnectionMonitoring = MiroNor.DeviceRegistration.Common.ConnectionMonitoring.WiFiAndRegistration;
            Settings.WifiDisconnectionTimeout = TimeSpan.FromSeconds(20);
        }

        public ServerHost Host { get; }
        public DeviceRegistrationServer Server { get; }
        public string RegistrationUri { get; }
        public InMemorySettingsStore Store { get; } = new InMemorySettingsStore();
        public TestClock Clock { get; } = new TestClock(DateTime.UtcNow);
        public RecordingLogging Logging { get; } = new RecordingLogging();
        public PlatformNotifier Bell { get; } = new PlatformNotifier();
        public PlatformNotifier StatusBar { get; } = new PlatformNotifier();
        public TestWifiManager Wifi { get; } = new TestWifiManager();
        public TestPnsReceiver Pns { get; } = new TestPnsReceiver();
        public TestPnsRegistrar PnsRegistrar { get; } = new TestPnsRegistrar();
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
        /// <summary>
        /// Null until StartAsync sets it, so Get needs a started runtime.
        /// </summary>
        public IServiceLocator Locator { get; private set; }

        /// <summary>The DR settings as they are now (a persisted update replaces the instance).</summary>
        public DrSettings Settings => Store.Get<DrSettings>().Value;

        /// <summary>The admin's view of the registration of this device (null before it registered).</summary>
        public Registration Registration => Server.All().FirstOrDefault(r => r.Id == Get<MiroNor.DeviceRegistration.Common.ISettings>().RegistrationId);

        /// <summary>How often the device registered (the server records a statistics sample each time).</summary>
        public int Registrations => Registration == null ? 0 : Server.With(Registration.Id, e => e.Samples.Count);

        public static async Task<DrRuntime> StartAsync()
        {
            // The locator is process-wide, so it is reset before each runtime is built and again
            // in Dispose.
            ServiceLocatorReset.Reset();
            var runtime = new DrRuntime();
            // WaitAsync(Wait) makes a stuck setup fail after ten seconds instead of hanging the
            // test.
            runtime.Locator = await RuntimeSetup.For(MiroNor.DeviceRegistration.Portable.Application.Setup)
                .DependsOn(MiroNor.Common.Application.Application.Setup)
                .DependsOn(MiroNor.Common.Configuration.Application.Setup)
                .WithPlatform(runtime.RegisterPlatform)
                .Start().WaitAsync(Wait);
            // Signals the app start only after setup has finished.
            runtime.Get<ICanTriggerAppLifetime>().AppIsStarted();
            return runtime;
        }

        public T Get<T>() where T : class => Locator.GetService<T>().Instance;

        /// <summary>
        /// Unlike the settings tests' Eventually, this one asserts: it polls every 10 ms and fails
        /// with the message once Wait has passed.
        /// </summary>
        public static void Eventually(Func<bool> condition, string what)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.Elapsed < Wait, "timed out waiting until " + what);
                Thread.Sleep(10);
            }
        }

        /// <summary>Starts the registration timer (as the app's background service does) and returns it.</summary>
        public TestTimer StartSender()
        {
            TestTimer timer = null;
            // Captures the first timer the clock creates while Start runs; ??= ignores later ones,
            // and the handler is removed right after, so later timers are not caught.
            Action<TestTimer> created = t => timer ??= t;
            Clock.OnTimerCreated += created;
            Get<IDeviceRegistrationSender>().Start();
            Clock.OnTimerCreated -= created;
            // The first attempt runs off the test thread; returning once the timer waits again
            // means that attempt has ended.
            WaitForNextAttempt(timer);
            return timer;
        }

        /// <summary>Lets the registration timer's time pass, then waits until that attempt ended (it schedules the next).</summary>
        public void Fire(TestTimer timer)
        {
            // Moves the clock by exactly the time left on this timer, so its due time is reached.
            Clock.FastForward(timer.RemainingTimeout);
            WaitForNextAttempt(timer);
        }

        /// <summary>
        /// IsWaiting turns true once an attempt is over and the next one is scheduled.
        /// </summary>
        private static void WaitForNextAttempt(TestTimer timer) => Eventually(() => timer.IsWaiting, "the registration attempt ended");

        public void Dispose()
        {
            try
            {
                // Stopping can throw; the finally still resets the locator and disposes the host.
                Get<IDeviceRegistrationSender>().Stop();
                Get<ICanTriggerAppLifetime>().AppIsStopped();
            }
            finally
            {
                ServiceLocatorReset.Reset();
                Host.Dispose();
            }
        }

        private void RegisterPlatform(IServiceContainerBuilder builder)
        {
            // One SettingsManager over Store for all three classes, with preferences kept in
            // memory.
            var manager = new SettingsManager(Store, Store, Store, new InMemoryDataStore());
            builder.RegisterService<IClock>(Clock);
            builder.RegisterService<ILogging>(Logging);
            builder.RegisterService<IAppDefinition>(new AppDefinition());
            builder.RegisterService<IAppVersion>(new AppVersion("2.4.1"));
            builder.RegisterService<IDeviceManager>(new DeviceManager());
            // UI work runs inline on the calling thread, so its effects are visible when the call
            // returns.
            builder.RegisterService<IUIThread>(new InlineThread());
            builder.RegisterService<IWebApiClient>(new WebApiClient());
            builder.RegisterService<IDialogFeature>(new TestDialog());
            builder.RegisterService<IPowerManager>(new FakePowerManager());
            builder.RegisterService<IWifiManager>(Wifi);
            builder.RegisterService<IBaseSettings>(new BaseSettings { Cid = "acme" });
            builder.RegisterService<ISettingsStore>(Store);
            builder.RegisterService<ISettingsManager>(manager);
            // Two channels on two recorders: NotificationsChannel shows on Bell, the system
            // channel on StatusBar.
            builder.RegisterService<INotificationsChannel>(new NotificationsChannel(Bell, Clock));
            builder.RegisterService<ISystemNotificationsChannel>(new SystemNotificationsChannel(StatusBar, Clock));
            builder.RegisterService<IFileManager>(new FileManager(Files));
            builder.RegisterService<IPnsRegistrar>(PnsRegistrar);
            builder.RegisterService<IPnsReceiver>(Pns);
            // Pushes of type localNotification go to StatusBar's OnReceive.
            Pns.Register("localNotification", StatusBar);
        }

        private sealed class AppDefinition : IAppDefinition
        {
            public string ApplicationKey => "Notification.Receiver";
        }

        private sealed class DeviceManager : IDeviceManager
        {
            /// <summary>
            /// Fixed answers: the same id, name and platform on every call, and always a Wi-Fi
            /// connection.
            /// </summary>
            public string GetId() => "device-7";
            public string Name => "Pixel 7";
            public OperatingSystems Platform => OperatingSystems.Android;
            public NetworkType GetConnectedNetworkType() => NetworkType.WiFi;
        }

        private sealed class InlineThread : IUIThread
        {
            public void Run(Action action) => action();
        }

        private sealed class FileManager : IFileManager
        {
            private readonly Dictionary<string, byte[]> _files;
            public FileManager(Dictionary<string, byte[]> files) => _files = files;
            /// <summary>
            /// Always returns false with a null writer: the assignment yields null, and null !=
            /// null is false.
            /// </summary>
            public bool TryCreate(string fileName, out TextWriter textWriter) => (textWriter = null) != null;
            public bool TryDelete(string fileName) => _files.Remove(fileName);
            /// <summary>
            /// Reads and deletes act on the shared Files dictionary, so a test's changes to Files
            /// are seen by the next upload.
            /// </summary>
            public bool TryRead(string fileName, out byte[] content) => _files.TryGetValue(fileName, out content);

            public bool TryGetFiles(string searchPattern, out IEnumerable<string> files)
            {
                // Turns a file pattern into an anchored regex: dots are escaped and each * becomes
                // .*, so *.log becomes ^.*\.log$, matching log_a.log but not notes.txt; ToList
                // copies the matches at the time of the call.
                var pattern = new System.Text.RegularExpressions.Regex("^" + searchPattern.Replace(".", @"\.").Replace("*", ".*") + "$");
                files = _files.Keys.Where(k => pattern.IsMatch(k)).ToList();
                return true;
            }
        }
    }

    /// <summary>A platform notifier (bell list or status bar) that records what it shows; as 008's system notifier it shows a push's "localNotification" with the template its category names.</summary>
    internal sealed class PlatformNotifier : IActionableNotifier, IPnsHandler
    {
        /// <summary>
        /// Templates are kept by key; TryAdd keeps the first template registered under a key.
        /// </summary>
        private readonly ConcurrentDictionary<string, IActionableNotificationTemplate> _templates = new ConcurrentDictionary<string, IActionableNotificationTemplate>();
        /// <summary>
        /// Concurrent queues, because notifications can be recorded from background threads.
        /// </summary>
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<IResolvableNotification> Shown = new ConcurrentQueue<IResolvableNotification>();
        public readonly ConcurrentQueue<IResolvableNotification> Withdrawn = new ConcurrentQueue<IResolvableNotification>();

        public Task Notify(string message)
        {
            Messages.Enqueue(message);
            return Task.CompletedTask;
        }

        public void Notify(IResolvableNotification notification) => Shown.Enqueue(notification);
        /// <summary>
        /// Every overload records to Shown, and scheduledTime is ignored.
        /// </summary>
        public void Notify(IResolvableNotification notification, DateTime? scheduledTime = null) => Shown.Enqueue(notification);
        public void Notify(IActionableNotification notification, DateTime? scheduledTime = null) => Shown.Enqueue(notification);
        public void Withdraw(IResolvableNotification notification) => Withdrawn.Enqueue(notification);
        public void RegisterTemplate(IActionableNotificationTemplate template) => _templates.TryAdd(template.Key, template);

        public Task OnReceive(IPayload payload)
        {
            // The payload must be a notification payload with a category and a title; a category
            // with no registered template shows nothing.
            var notification = ((IPayloadWithNotification)payload).Notification;
            if (_templates.TryGetValue(notification["category"].ToString(), out var template))
                Shown.Enqueue(new ActionableNotification(template) { Title = notification["title"].ToString() });
            return Task.CompletedTask;
        }
    }

    internal sealed class TestWifiManager : IWifiManager
    {
        /// <summary>
        /// volatile, so a state set on the test thread is read fresh by other threads.
        /// </summary>
        public volatile WifiState State = WifiState.Connected;
        public event Action<WifiState> StateChanged;

        /// <summary>
        /// Changes the state and raises StateChanged, as a real change would.
        /// </summary>
        public void Set(WifiState state)
        {
            State = state;
            StateChanged?.Invoke(state);
        }

        public WifiState GetState() => State;
        public WifiConnectionInfo GetConnectionInfo() => new WifiConnectionInfo { SSID = "office", IPv4 = "10.1.2.3" };
        public Task<IEnumerable<WifiNetworkInfo>> GetAvailableNetworks(TimeSpan timeout) => Task.FromResult(Enumerable.Empty<WifiNetworkInfo>());
        public void Dispose() { }
    }

    /// <summary>The platform's push receiver (024's PnsReceiver); <see cref="Receive"/> is a push arriving.</summary>
    internal sealed class TestPnsReceiver : MiroNor.Sense.PushNotification.PnsReceiver
    {
        /// <summary>
        /// Exposes the protected OnReceive, so a test can deliver a push.
        /// </summary>
        public void Receive(IPayload payload) => OnReceive(payload);
        protected override void LogDiagnostic(string message) { }
    }

    internal sealed class TestPnsRegistrar : IPnsRegistrar
    {
        public event Action<string> TokenReceived;
        /// <summary>
        /// RegisterFailed keeps no handlers, so it is never raised; Register and Unregister
        /// complete at once.
        /// </summary>
        public event Action<Exception> RegisterFailed { add { } remove { } }
        /// <summary>
        /// Simulates the platform delivering a push token to the TokenReceived handlers.
        /// </summary>
        public void Receive(string token) => TokenReceived?.Invoke(token);
        public Task Register() => Task.CompletedTask;
        public Task Unregister() => Task.CompletedTask;
    }
}

/*
 * Builds a test host in which a RuntimeSetup runner starts the TestApp on top of the two portable
 * module setups, with recording fakes and a new SQLite file registered as the platform services.
 * StartAsync clears the process-wide locator state, builds the setup with a Wi-Fi manager and
 * awaits Start under the ten-second Wait. The fakes collect what the modules ask of them (log
 * lines, confirmations, notifications, templates, shortcuts) in lists and concurrent queues, so
 * tests can read them directly or poll them with Eventually. Dispose shuts down a started runtime
 * the test left running, then resets global state again, disposes the connection and deletes the
 * database file if this instance chose its path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Device.Models;
using MiroNor.Common.Dialogs;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Log;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Parameters;
using MiroNor.Common.Resources;
using MiroNor.Common.SQLite;
using MiroNor.Common.Timing;
using MiroNor.Tests.TestSupport;
using Xunit;
using ISQLiteConnection = MiroNor.Common.SQLite.Async.ISQLiteConnection;

namespace MiroNor.Tests.Portable
{
    /// <summary>
    /// The portable modules (012 Common, 007 Common.Configuration) and a small app set-up started by the RuntimeSetup
    /// runner, with a platform of fakes in the place of what 008 (the phone) and 016 (the settings) register.
    /// </summary>
    internal sealed class PortableRuntime : IDisposable
    {
        /// <summary>
        /// Bounds every wait in these tests (start, shutdown, Eventually, waiting for a
        /// confirmation, awaited tasks), so a test that hangs fails after ten seconds instead of
        /// blocking the run.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        public const int Active = 2, Paused = 3; // AppControl's persisted PauseStateMachine.States

        /// <summary>
        /// True only when the caller passed no path, so Dispose deletes only a file whose name this
        /// instance generated; a file passed in by the caller is left in place.
        /// </summary>
        private readonly bool _ownsDatabase;
        /// <summary>
        /// Set by ShutdownAsync before it awaits, so Dispose does not call Shutdown a second time,
        /// even when the first call timed out or threw.
        /// </summary>
        private bool _shutDown;

        public PortableRuntime(string databasePath = null)
        {
            _ownsDatabase = databasePath == null;
            DatabasePath = databasePath ?? NewDatabasePath();
        }

        public TestApp App { get; } = new TestApp();
        public TestDialog Dialog { get; } = new TestDialog();
        public FakePowerManager Power { get; } = new FakePowerManager();
        public RecordingNotifier SystemNotifier { get; } = new RecordingNotifier();
        public AppStateLog AppState { get; } = new AppStateLog();
        public RecordingLogging Logging { get; } = new RecordingLogging();
        /// <summary>
        /// Both pause preferences start On; this object is what the modules receive as
        /// IBaseSettings.
        /// </summary>
        public BaseSettings Settings { get; } = new BaseSettings { PauseManuallyEnabled = ActionPreference.On, PauseWhileCharging = ActionPreference.On };
        public string DatabasePath { get; }
        /// <summary>
        /// Runtime and Locator stay null until StartAsync sets them; with a null Locator, Dispose
        /// skips the shutdown and the connection.
        /// </summary>
        public IRuntimeSetup Runtime { get; private set; }
        public IServiceLocator Locator { get; private set; }

        /// <summary>Checks the condition every few milliseconds until it holds (true) or <see cref="Wait"/> passed (false).</summary>
        public static bool Eventually(Func<bool> condition)
        {
            // The condition is checked once before any sleep, so a condition that already holds
            // returns true at once; one that holds after about 250 ms returns after roughly 25
            // polls.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                // The timeout is checked only after a failed check, so the condition always gets a
                // last check before false is returned.
                if (stopwatch.Elapsed > Wait)
                    return false;
                // Blocks the calling thread; the condition is expected to be made true by another
                // thread, such as the modules' background work.
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// The GUID in "N" format (32 hex digits, no dashes) gives each runtime its own file in the
        /// temp folder, so no two tests share stored settings.
        /// </summary>
        public static string NewDatabasePath() => Path.Combine(Path.GetTempPath(), $"mironor-t5a-{Guid.NewGuid():N}.db3");

        public static async Task<PortableRuntime> StartAsync(string databasePath = null)
        {
            // Cleared before the runtime is built, because the runner publishes the locator in a
            // process-wide slot that an earlier test may have filled.
            ServiceLocatorReset.Reset();
            var runtime = new PortableRuntime(databasePath);
            // withWifi is true because TestApp lists IWifiManager as required; without it Start
            // throws, as AMissingRequiredServiceFailsTheStartAndNamesIt expects.
            runtime.Runtime = runtime.CreateSetup(withWifi: true);
            // WaitAsync turns a hanging start into a TimeoutException after Wait instead of
            // blocking the test.
            runtime.Locator = await runtime.Runtime.Start().WaitAsync(Wait);
            return runtime;
        }

        /// <summary>
        /// Each call builds a new, unstarted setup: the app depends on the Common setup and then
        /// the Configuration setup, and the platform callback registers this instance's fakes.
        /// </summary>
        public IRuntimeSetup CreateSetup(bool withWifi) =>
            RuntimeSetup.For(App)
                .DependsOn(MiroNor.Common.Application.Application.Setup)
                .DependsOn(MiroNor.Common.Configuration.Application.Setup)
                .WithPlatform(builder => RegisterPlatform(builder, withWifi));

        /// <summary>
        /// Unwraps the Instance of what the locator returns; before StartAsync, Locator is null and
        /// this throws.
        /// </summary>
        public T Get<T>() where T : class => Locator.GetService<T>().Instance;

        /// <summary>
        /// The cast holds because RegisterPlatform registers a TestShortcutManager for
        /// IShortcutManager.
        /// </summary>
        public TestShortcutManager Shortcuts => (TestShortcutManager)Get<IShortcutManager>();

        /// <summary>How many pause or resume attempts ended (their final rollback found nothing to undo) in the given state.</summary>
        public int AttemptsEndedIn(string state) => Logging.Lines.Count(l => l.EndsWith("`Rollback` failed. Current state: " + state + "."));

        /// <summary>
        /// The key is AppControl's full type name plus ".AppPauseState"; -1 means nothing is
        /// stored, which differs from both Active (2) and Paused (3).
        /// </summary>
        public int StoredPauseState() => Get<ISettingsManager>().GetOrDefault(typeof(AppControl).FullName + ".AppPauseState", -1);

        public async Task ShutdownAsync()
        {
            // The flag is set before the await, so a shutdown that times out or throws still marks
            // the runtime as shut down for Dispose.
            _shutDown = true;
            await Runtime.Shutdown().WaitAsync(Wait);
        }

        public void Dispose()
        {
            try
            {
                // Task.Wait with a timeout returns false instead of throwing when time runs out; a
                // faulted shutdown throws an AggregateException, and the finally block still runs.
                if (Locator != null && !_shutDown)
                    ShutdownAsync().Wait(Wait);
            }
            finally
            {
                // Runs even when the shutdown failed, so the next test finds the locator slot and
                // ModuleAssets cleared.
                ServiceLocatorReset.Reset();
                // Disposes the connection after shutdown so the database file is closed before
                // File.Delete; both null-conditional steps let Dispose run when no connection was
                // ever created.
                Locator?.GetService<ISQLiteConnection>().Instance?.Dispose();
                // File.Delete does not throw when the file was never created, for example when the
                // start failed early.
                if (_ownsDatabase)
                    File.Delete(DatabasePath);
            }
        }

        private void RegisterPlatform(IServiceContainerBuilder builder, bool withWifi)
        {
            // Leaving this registration out is how a test makes the app's required IWifiManager
            // missing.
            if (withWifi)
                builder.RegisterService<IWifiManager>(new FakeWifiManager());
            // Instance registrations hand the modules this runtime's own objects, so the test
            // reads exactly what the modules logged, asked, registered or read.
            builder.RegisterService<ILogging>(Logging);
            builder.RegisterService<IDialogFeature>(Dialog);
            builder.RegisterService<IPowerManager>(Power);
            builder.RegisterService<IAppStateRegistrations>(AppState);
            builder.RegisterService<IBaseSettings>(Settings);
            // TempDatabase supplies only the file path; the connection below is built from it.
            builder.RegisterService<ISQLiteProvider>(new TempDatabase(DatabasePath));
            // A factory registration: the async connection is built from the provider on first
            // request and bound to the locator's IBackgroundThread, which runs its calls.
            builder.RegisterService<ISQLiteConnection>(l => l.GetService<ISQLiteProvider>().Instance.GetAsyncConnection(l.GetService<IBackgroundThread>().Instance));
            builder.RegisterService<ISettingsManager>(l =>
            {
                // One Configuration object fills three constructor parameters of SettingsManager;
                // values are stored through a SQLiteDataStore on the shared connection with the
                // locator's clock.
                var configuration = new MiroNor.Common.Configuration.Configuration();
                var store = new SQLiteDataStore(l.GetService<ISQLiteConnection>().Instance, l.GetService<IClock>().Instance);
                return new SettingsManager(configuration, configuration, configuration, store);
            });
            // The channel wraps SystemNotifier, so the templates and notifications the modules
            // send land in its queues.
            builder.RegisterService<ISystemNotificationsChannel>(l => new SystemNotificationsChannel(SystemNotifier, l.GetService<IClock>().Instance));
            builder.RegisterService(new ModuleAssets());
            // The shortcut manager gets every registered IHasShortcuts service, the app lifetime
            // and the recording logger; Shortcuts casts it back for tests.
            builder.RegisterService<IShortcutManager>(l => new TestShortcutManager(
                l.GetServicesOfType<IHasShortcuts>().Select(s => s.Instance), l.GetService<IAppLifetime>().Instance, l.GetService<ILogging>().Instance));
        }
    }

    /// <summary>The app's own set-up: registers a service, records its calls and the lifetime events it sees.</summary>
    internal sealed class TestApp : IAppSetup, IAppDefinition
    {
        /// <summary>
        /// Holds the setup calls and lifetime events in the order they happened;
        /// LifetimeEventsFollowTheHostThePauseAndTheShutdown compares the whole list.
        /// </summary>
        public readonly List<string> Log = new List<string>();
        public string ApplicationKey => "Test";
        public IAppDefinition Definition => this;
        /// <summary>
        /// A required service that no setup registers makes Start throw with its name; leaving out
        /// Wi-Fi is how a test triggers this.
        /// </summary>
        public IEnumerable<Type> RequiredServices => new[] { typeof(IAppControl), typeof(IWifiManager) };
        /// <summary>
        /// A demanded service that is missing is only logged and the start goes on; no setup here
        /// registers IAppStatusNotificationManager.
        /// </summary>
        public IEnumerable<Type> DemandedServices => new[] { typeof(IAppStatusNotificationManager) };

        public Task RegisterServices(IServiceContainerBuilder builder)
        {
            Log.Add("register");
            // Greeter's factory resolves IAppControl from the locator, so a test can check that
            // the app's registration sees the modules' services.
            builder.RegisterService(l => new Greeter(l.GetService<IAppControl>().Instance));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handlers are attached after "initialize" is logged, so each event raised later is
        /// appended in order; "Resumed" from restoring the stored state comes before "Initialized".
        /// </summary>
        public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default)
        {
            Log.Add("initialize");
            var lifetime = serviceLocator.GetService<IAppLifetime>().Instance;
            lifetime.Initialized += () => Log.Add("Initialized");
            lifetime.Started += () => Log.Add("Started");
            lifetime.Activated += () => Log.Add("Activated");
            lifetime.Deactivated += () => Log.Add("Deactivated");
            lifetime.Paused += () => Log.Add("Paused");
            lifetime.Resumed += () => Log.Add("Resumed");
            lifetime.Stopped += () => Log.Add("Stopped");
            lifetime.Finishing += () => Log.Add("Finishing");
            lifetime.Finished += () => Log.Add("Finished");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Logged before the lifetime raises Finished, so "shutdown" ends up second to last in Log.
        /// </summary>
        public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default)
        {
            Log.Add("shutdown");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Keeps the IAppControl resolved when the locator created it, for comparison with the one the
    /// locator hands out.
    /// </summary>
    internal sealed class Greeter
    {
        public Greeter(IAppControl appControl) => AppControl = appControl;
        public IAppControl AppControl { get; }
    }

    /// <summary>A platform dialog (as 008's DialogFeature derives from DialogFeatureBase); the test presses its buttons.</summary>
    internal sealed class TestDialog : DialogFeatureBase
    {
        /// <summary>
        /// BlockingCollection lets Next wait on the test thread until a module asks for a
        /// confirmation from another thread.
        /// </summary>
        private readonly BlockingCollection<Confirmation> _confirmations = new BlockingCollection<Confirmation>();
        public readonly ConcurrentQueue<string> Alerts = new ConcurrentQueue<string>();

        /// <summary>
        /// The Null logger keeps the dialog base's own logging out of RecordingLogging's lines.
        /// </summary>
        public TestDialog() : base(MiroNor.Common.Log.Logging.Null)
        {
        }

        public Confirmation Next()
        {
            // TryTake waits up to Wait; when nothing was asked in that time, the assertion fails
            // the test with this message.
            Assert.True(_confirmations.TryTake(out var confirmation, PortableRuntime.Wait), "no confirmation was asked");
            return confirmation;
        }

        /// <summary>
        /// Lets a test check that no confirmation was asked, such as after shutdown.
        /// </summary>
        public bool HasPending => _confirmations.Count > 0;

        protected override Task ShowConfirmationAsync(Guid instanceId, string title, string message, string positiveButtonCaption,
            EventHandler<EventArgs> positiveButtonAction, string negativeButtonCaption, EventHandler<EventArgs> negativeButtonAction, CancellationToken cancellation)
        {
            // Stores the button actions without calling them; nothing runs until the test calls
            // Answer on what Next returns.
            _confirmations.Add(new Confirmation(message, positiveButtonAction, negativeButtonAction));
            return Task.CompletedTask;
        }

        protected override Task ShowAlertAsync(Guid instanceId, string title, string message, string closeButtonCaption,
            EventHandler<EventArgs> closeButtonAction, CancellationToken cancellation)
        {
            // Alerts are recorded and then closed at once by calling the close action before
            // returning.
            Alerts.Enqueue(message);
            closeButtonAction(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public sealed class Confirmation
        {
            private readonly EventHandler<EventArgs> _yes, _no;

            public Confirmation(string message, EventHandler<EventArgs> yes, EventHandler<EventArgs> no)
            {
                Message = message;
                _yes = yes;
                _no = no;
            }

            public string Message { get; }

            /// <summary>
            /// Answer(true) runs the positive button's action, Answer(false) the negative one, with
            /// the Confirmation as sender.
            /// </summary>
            public void Answer(bool yes) => (yes ? _yes : _no)(this, EventArgs.Empty);
        }
    }

#pragma warning disable 618
    /// <summary>
    /// Every level goes into one queue with no level marker, and an error keeps only its exception
    /// message; Enable and Disable do nothing, so lines are always recorded.
    /// </summary>
    internal sealed class RecordingLogging : ILogging
    {
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        public void Enable() { }
        public void Disable() { }
        public void Diagnostic(string message) => Lines.Enqueue(message);
        public void Event(string message) => Lines.Enqueue(message);
        public void Warning(string message) => Lines.Enqueue(message);
        public void Error(Exception exception) => Lines.Enqueue(exception.Message);
    }
#pragma warning restore 618

    /// <summary>
    /// Plug and Unplug raise the events, but IsPlugged stays false and the battery level stays 0.5,
    /// so state queries do not follow the events.
    /// </summary>
    internal sealed class FakePowerManager : IPowerManager
    {
        public event Action Plugged;
        public event Action Unplugged;
        public void Plug() => Plugged?.Invoke();
        public void Unplug() => Unplugged?.Invoke();
        public bool IsPlugged() => false;
        public double GetBatteryLevel() => 0.5;
        public void Dispose() { }
    }

    /// <summary>
    /// Always reports a connected network with fixed connection info; handlers added to
    /// StateChanged are dropped, so no state change is ever raised.
    /// </summary>
    internal sealed class FakeWifiManager : IWifiManager
    {
        public event Action<WifiState> StateChanged { add { } remove { } }
        public WifiState GetState() => WifiState.Connected;
        public WifiConnectionInfo GetConnectionInfo() => new WifiConnectionInfo { SSID = "office", IPv4 = "10.1.2.3" };
        public Task<IEnumerable<WifiNetworkInfo>> GetAvailableNetworks(TimeSpan timeout) => Task.FromResult(Enumerable.Empty<WifiNetworkInfo>());
        public void Dispose() { }
    }

    /// <summary>Collects the app-state providers (as 019's registrations do).</summary>
    internal sealed class AppStateLog : IAppStateRegistrations
    {
        /// <summary>
        /// Providers are kept in registration order; Unregister removes the first matching entry.
        /// </summary>
        private readonly List<IAppStateProvider> _providers = new List<IAppStateProvider>();
        public void Register(IAppStateProvider provider) => _providers.Add(provider);
        public void Unregister(IAppStateProvider provider) => _providers.Remove(provider);
        /// <summary>
        /// ToList takes a snapshot, so registrations made later do not change a result already
        /// returned.
        /// </summary>
        public IEnumerable<KeyValuePair<string, ITypedValue>> GetAppState(bool detailed = true) => _providers.SelectMany(p => p.GetAppState(detailed)).ToList();
    }

    /// <summary>A platform notifier that records what it is asked to show.</summary>
    internal sealed class RecordingNotifier : IActionableNotifier
    {
        /// <summary>
        /// Keys of the registered templates, in registration order.
        /// </summary>
        public readonly ConcurrentQueue<string> Templates = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<INotification> Shown = new ConcurrentQueue<INotification>();
        public readonly ConcurrentQueue<INotification> Withdrawn = new ConcurrentQueue<INotification>();
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<DateTime?> Scheduled = new ConcurrentQueue<DateTime?>();

        public Task Notify(string message)
        {
            Messages.Enqueue(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This overload records only in Shown, so Shown and Scheduled can differ in length.
        /// </summary>
        public void Notify(IResolvableNotification notification) => Shown.Enqueue(notification);

        public void Notify(IResolvableNotification notification, DateTime? scheduledTime = null)
        {
            Shown.Enqueue(notification);
            Scheduled.Enqueue(scheduledTime);
        }

        public void Withdraw(IResolvableNotification notification) => Withdrawn.Enqueue(notification);

        /// <summary>
        /// Only the template key is kept; tests look templates up by key.
        /// </summary>
        public void RegisterTemplate(IActionableNotificationTemplate template) => Templates.Enqueue(template.Key);

        /// <summary>
        /// Actionable notifications go through the scheduled overload, so each one is recorded in
        /// both Shown and Scheduled.
        /// </summary>
        public void Notify(IActionableNotification notification, DateTime? scheduledTime = null) => Notify((IResolvableNotification)notification, scheduledTime);
    }

    /// <summary>
    /// Publishing is reduced to the Published string, so a test can compare the set of active
    /// shortcuts with one string.
    /// </summary>
    internal sealed class TestShortcutManager : ShortcutManagerBase
    {
        public TestShortcutManager(IEnumerable<IHasShortcuts> providers, IAppLifetime lifetime, ILogging logging)
            : base(providers, lifetime, logging)
        {
        }

        /// <summary>The keys of the published shortcuts, comma-separated ("" when suppressed).</summary>
        public volatile string Published = "";

        /// <summary>
        /// Joins the keys in the order given; shortcuts with keys "a" and "b" give "a,b". Published
        /// is volatile so a test polling from another thread sees the latest value.
        /// </summary>
        protected override void InternalPublish(IEnumerable<IShortcut> shortcuts) => Published = string.Join(",", shortcuts.Select(s => s.Key));

        protected override void InternalSuppress() => Published = "";
    }

    /// <summary>
    /// Only returns the path it was given; connections are made from that path.
    /// </summary>
    internal sealed class TempDatabase : ISQLiteProvider
    {
        private readonly string _path;
        public TempDatabase(string path) => _path = path;
        public string GetDatabasePath() => _path;
    }
}

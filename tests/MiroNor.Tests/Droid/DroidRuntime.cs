using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Droid;
using MiroNor.Common.Droid.Activities;
using MiroNor.Common.Droid.Application;
using MiroNor.Common.Droid.Data;
using MiroNor.Common.Droid.Dialogs;
using MiroNor.Common.Droid.Fragments;
using MiroNor.Common.Droid.Models;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Overlays;
using MiroNor.Common.SQLite;
using MiroNor.Common.Timing;
using MiroNor.Tests.TestSupport;
using Fragment = AndroidX.Fragment.App.Fragment;
using ISQLiteConnection = MiroNor.Common.SQLite.Async.ISQLiteConnection;

namespace MiroNor.Tests.Droid
{
    /// <summary>
    /// The 008 layer on the Android stand-in, joined as the app joins it: the stand-in boots <see cref="TestDroidApp"/>
    /// (a 008 BaseApplication) with StartupActivity as launcher; its SetupApplication starts a RuntimeSetup (012's common
    /// set-up, then SetupAndroid on the application context, plus what the app itself gives: settings over 008's
    /// SQLiteProvider, a push receiver, LoadingOverlay = BusyProgressDialog); TryLaunch then grants the permissions and
    /// goes to <see cref="HomeActivity"/> (a BaseDrawerActivity) or, unauthorized, to <see cref="SignInActivity"/>.
    /// Dispose shuts the set-up down and puts the device back (permissions, Wi-Fi, call, dialogs).
    /// </summary>
    internal sealed class DroidRuntime : IDisposable
    {
        /// <summary>
        /// The single bound for every wait in the Droid tests.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// This is static because TestDroidApp is created by the Android runtime, not by this
        /// class, and reaches the runtime through it. It is set in Boot and cleared in Dispose.
        /// </summary>
        internal static DroidRuntime Current;

        /// <summary>
        /// Each runtime gets its own database file, so tests never share data. Dispose deletes the
        /// file.
        /// </summary>
        private readonly string _database = "mironor-droid-" + Guid.NewGuid().ToString("N") + ".db3";
        /// <summary>
        /// Continuations must not run inline on the thread that raises IAppLifetime.Started.
        /// </summary>
        private readonly TaskCompletionSource<bool> _started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Every permission changed through SetPermission, so Dispose can grant it again.
        /// </summary>
        private readonly List<string> _permissions = new List<string>();
        private IRuntimeSetup _setup;

        public bool Authorized { get; set; } = true;
        public Func<Task> StartService { get; set; } = () => Task.CompletedTask;
        public List<IPermissionRequest> Requests { get; } = new List<IPermissionRequest>();
        public Action<IServiceContainerBuilder> Platform { get; set; }
        public TestDroidApp App { get; private set; }
        public IServiceLocator Locator { get; private set; }
        public BaseSettings Settings { get; } = new BaseSettings { PauseManuallyEnabled = ActionPreference.On };

        /// <summary>Boots the app; the launch goes on in the background (see <see cref="Started"/>).</summary>
        public static DroidRuntime Boot(Action<DroidRuntime> configure = null)
        {
            // The reset comes before booting so services from an earlier runtime are not found.
            ServiceLocatorReset.Reset();
            DismissDialogs(); // e.g. asked by apps of earlier tests (AppControl answers ModuleAssets' static shortcut events)
            AndroidRuntime.PackageName = "mironor.tests.droid";
            var runtime = new DroidRuntime();
            // configure runs before the app boots, so the app's callbacks see the configured
            // Authorized, StartService, Platform and Requests.
            configure?.Invoke(runtime);
            // This must be set before AndroidRuntime.Boot, because SetupApplication reads Current
            // during the boot.
            Current = runtime;
            runtime.App = (TestDroidApp)AndroidRuntime.Boot(typeof(TestDroidApp), typeof(StartupActivity));
            return runtime;
        }

        /// <summary>Boots the app and waits until the launch has shown the main activity.</summary>
        public static DroidRuntime Start(Action<DroidRuntime> configure = null)
        {
            var runtime = Boot(configure);
            Assert(runtime._started.Task.Wait(Wait), "the app did not start");
            Assert(Eventually(() => AndroidRuntime.CurrentActivity is HomeActivity), "the main activity is not shown:\n" + ScreenDump.Dump());
            Idle();
            return runtime;
        }

        public Task Started => _started.Task;

        public T Get<T>() where T : class => Locator.GetService<T>().Instance;

        /// <summary>The device's answer for a permission (put back to granted on dispose).</summary>
        public void SetPermission(string permission, bool granted, bool neverAskAgain = false)
        {
            _permissions.Add(permission);
            AndroidRuntime.SetPermission(permission, granted, neverAskAgain);
        }

        public static bool Eventually(Func<bool> condition)
        {
            // Polls every 10 ms and returns false after Wait rather than throwing. The condition
            // may run many times, so any side effect in it must bear repeating.
            var until = DateTime.UtcNow + Wait;
            while (!AndroidRuntime.Run(condition))
            {
                if (DateTime.UtcNow > until) return false;
                Thread.Sleep(10);
            }

            return true;
        }

        /// <summary>Waits until the screen shows the text (and the main thread is idle); returns the screen.</summary>
        public static string Shows(string text)
        {
            string screen = null;
            // screen is assigned inside the condition so the failure message shows the last dump
            // taken.
            Assert(Eventually(() => (screen = ScreenDump.Dump()).Contains(text)), $"the screen does not show \"{text}\":\n{screen}\n{string.Join("\n", AndroidRuntime.Logcat.TakeLast(20))}");
            Idle();
            return screen;
        }

        public static void Tap(string target)
        {
            // Idling first means the tap finds the screen with its posted updates applied.
            Idle();
            Assert(ScreenDump.Tap(target), $"nothing to tap as \"{target}\":\n{ScreenDump.Dump()}");
        }

        /// <summary>Lets the main thread run what was posted to it (and what that posted in turn).</summary>
        public static void Idle()
        {
            // Three passes cover work posted by posted work, two levels deep; longer chains may
            // still be pending.
            for (var i = 0; i < 3; i++) AndroidRuntime.Run(() => { });
        }

        private static void DismissDialogs() => AndroidRuntime.Run(() =>
        {
            foreach (var dialog in Dialog.Showing) dialog.Dismiss();
        });

        private static void Assert(bool condition, string message) => Xunit.Assert.True(condition, message);

        internal void Start(Context context)
        {
            _setup = RuntimeSetup.For(new TestSetup())
                .DependsOn(MiroNor.Common.Application.Application.Setup)
                .WithPlatform(builder =>
                {
                    // Android's services come first; the registrations below and Platform's come
                    // after them.
                    builder.SetupAndroid(context);
                    builder.RegisterService<IBaseSettings>(Settings);
                    builder.RegisterService<IPnsReceiver>(new TestPnsReceiver());
                    builder.RegisterService<ISQLiteProvider>(new SQLiteProvider(_database));
                    // The connection is made when first resolved, from the provider, on the
                    // background thread.
                    builder.RegisterService<ISQLiteConnection>(l => l.GetService<ISQLiteProvider>().Instance.GetAsyncConnection(l.GetService<IBackgroundThread>().Instance));
                    builder.RegisterService<ISettingsManager>(l =>
                    {
                        var configuration = new MiroNor.Common.Configuration.Configuration();
                        var store = new SQLiteDataStore(l.GetService<ISQLiteConnection>().Instance, l.GetService<IClock>().Instance);
                        // One configuration object serves all three configuration parameters.
                        return new SettingsManager(configuration, configuration, configuration, store);
                    });
                    Platform?.Invoke(builder);
                });
            // Task.Run keeps Start's continuations off this thread while it blocks on Result.
            Locator = Task.Run(() => _setup.Start()).Result;
            // TrySetResult, because Started may be raised again when the app relaunches, e.g.
            // after SignIn.
            Locator.GetService<IAppLifetime>().Instance.Started += () => _started.TrySetResult(true);
            // This needs the locator's IUIThread, so it can only follow Start.
            LoadingOverlay.Current = new BusyProgressDialog(Get<IUIThread>());
        }

        public void Dispose()
        {
            try
            {
                // Shutdown is bounded by Wait, so a hung shutdown does not stop the cleanup below.
                Task.Run(() => _setup?.Shutdown()).Wait(Wait);
                // Dialogs are dismissed and activities finished before the device state is reset,
                // so the next test boots onto an empty screen.
                DismissDialogs();
                AndroidRuntime.Run(() =>
                {
                    foreach (var activity in AndroidRuntime.Activities) activity.Finish();
                });
                foreach (var permission in _permissions) AndroidRuntime.SetPermission(permission, true);
                // The default network, connected, as every boot expects.
                AndroidRuntime.SetWifi(true, "MiroNor-WiFi", "127.0.0.1");
                AndroidRuntime.SetCallState(Android.Telephony.CallState.Idle);
                Idle();
            }
            finally
            {
                // This runs even if the cleanup above throws. The connection is disposed before
                // the file is deleted, so the file is no longer held open.
                LoadingOverlay.Current = null;
                Locator?.GetService<ISQLiteConnection>().Instance?.Dispose();
                ServiceLocatorReset.Reset();
                Current = null;
                // Only IOException is ignored; any other exception propagates.
                try { File.Delete(new SQLiteProvider(_database).GetDatabasePath()); } catch (IOException) { }
            }
        }

        private sealed class TestSetup : IAppSetup, IAppDefinition
        {
            public string ApplicationKey => "Droid";
            public IAppDefinition Definition => this;
            /// <summary>
            /// Context must be registered, which SetupAndroid does.
            /// </summary>
            public IEnumerable<Type> RequiredServices => new[] { typeof(Context) };
            public IEnumerable<Type> DemandedServices => null;
            public Task RegisterServices(IServiceContainerBuilder builder) => Task.CompletedTask;
            public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default) => Task.CompletedTask;
            public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default) => Task.CompletedTask;
        }
    }

    /// <summary>The app: as 021's application, it hands the current activity to the snackbar and the busy overlay.</summary>
    public sealed class TestDroidApp : BaseApplication
    {
        public TestDroidApp(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            // Each activity change retargets the snackbar and the busy overlay. The null checks
            // cover the time before the locator or the overlay exists.
            CurrentActivityChanged += activity =>
            {
                (ServiceLocator?.GetService<ISnackBarNotifier>().Instance as MiroNor.Common.Droid.Notifiers.SnackBarNotifier)?.SetContext(activity);
                (LoadingOverlay.Current as BusyProgressDialog)?.SetContext(activity);
            };
        }

        public override int NotificationSmallIcon => Resource.Drawable.SettingsIcon;
        public override Type MainActivity => typeof(HomeActivity);
        protected override Type SignInActivity => typeof(SignInActivity);

        /// <summary>
        /// Called during boot; Current has already been set by Boot.
        /// </summary>
        protected override void SetupApplication(Context context) => DroidRuntime.Current.Start(context);

        protected override void OnBeforeStartupApplication()
        {
            // Requests are registered before startup so the launch grants them with the others.
            var permissions = ServiceLocator.GetService<IPermissionManager>().Instance;
            foreach (var request in DroidRuntime.Current.Requests) permissions.Register(request);
        }

        /// <summary>
        /// Read on every launch, so SignIn's change applies to the relaunch.
        /// </summary>
        protected override Task<bool> HasValidAuthorizationInfo() => Task.FromResult(DroidRuntime.Current.Authorized);

        protected override Task StartService() => DroidRuntime.Current.StartService();
    }

    /// <summary>The main screen: a drawer with an information page (the fallback) and 008's system notifications.</summary>
    public sealed class HomeActivity : BaseDrawerActivity
    {
        /// <summary>
        /// Services are resolved statically because the Android runtime creates the activity with a
        /// parameterless constructor; the locator must exist by then.
        /// </summary>
        public HomeActivity() : base(Get<IPermissionManager>(), Get<ISettingsManager>(), null)
        {
            NavMenuItems = new[]
            {
                new NavMenuItem(typeof(InfoFragment), 1, "Info", isFallback: true),
                new NavMenuItem(typeof(NotificationsFragment), 2, "Notices"),
            };
        }

        private static T Get<T>() where T : class => ServiceLocator.Instance.GetService<T>().Instance;
    }

    public sealed class InfoFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            new TextView(inflater.Context) { Text = "Info page" };
    }

    /// <summary>The sign-in screen: signing in launches the app again (as 004's sign-in does).</summary>
    public sealed class SignInActivity : AppCompatActivity
    {
        public void SignIn()
        {
            // This is set before TryLaunch so the relaunch finds the app authorized.
            DroidRuntime.Current.Authorized = true;
            ((BaseApplication)Application).TryLaunch();
        }
    }

    /// <summary>The platform's push receiver (024's PnsReceiver), which SystemNotificationNotifier registers with.</summary>
    internal sealed class TestPnsReceiver : MiroNor.Sense.PushNotification.PnsReceiver
    {
        protected override void LogDiagnostic(string message) { }
    }
}

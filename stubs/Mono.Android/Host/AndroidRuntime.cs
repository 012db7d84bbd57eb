// Stand-in's host API (not part of Android): what the device program uses to play the phone around the app. It boots
// the app as Android would (the Application on the main thread, then the launcher activity), shows the state a screen
// needs (activities, status-bar notifications, shortcuts, sounds, vibration, logcat, crashes), and takes what a user
// or the phone does (back, a broadcast, permission answers, Wi-Fi, calls). Android's own types reach the runtime
// state through the internal members here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Service.Notification;

namespace Android.App
{
    /// <summary>The stand-in's host API: boots and drives the app in place of an Android phone.</summary>
    public static class AndroidRuntime
    {
        /// <summary>The name of the exemption from auto-revoking permissions in the answer table.</summary>
        public const string AutoRevokeExemption = "android.intent.action.AUTO_REVOKE_PERMISSIONS";

        private static readonly ConcurrentDictionary<string, bool> Answers = new ConcurrentDictionary<string, bool>();
        private static readonly ConcurrentDictionary<string, bool> NeverAskAgain = new ConcurrentDictionary<string, bool>();
        private static readonly ConcurrentDictionary<string, Java.Lang.Object> SystemServices = new ConcurrentDictionary<string, Java.Lang.Object>();

        internal static readonly ActivityStack Tasks = new ActivityStack();
        internal static readonly ServiceRegistry Services = new ServiceRegistry();
        internal static readonly BroadcastBus Broadcasts = new BroadcastBus();
        internal static readonly PackageManager Packages = new PackageManager();
        internal static readonly Resources AppResources = new Resources();
        internal static readonly AssetManager AppAssets = new AssetManager();

        /// <summary>The package name (default: the application type's namespace, lower case).</summary>
        public static string PackageName { get; set; } = "com.example.app";

        /// <summary>The version name of the package (default: the application assembly's version).</summary>
        public static string VersionName { get; set; } = "1.0";

        /// <summary>The label of the app (default: the application type's name).</summary>
        public static string Label { get; set; } = "App";

        /// <summary>The app's data folder (shared preferences are kept there, external files below it); null: memory only.</summary>
        public static string DataFolder { get; set; }

        /// <summary>The folder of the app's assets.</summary>
        public static string AssetsFolder { get; set; }

        /// <summary>The launcher activity given at boot.</summary>
        public static Type LauncherActivity { get; private set; }

        /// <summary>The last exception that escaped the main thread unhandled (the app "crashed"), or null.</summary>
        public static Exception LastCrash { get; private set; }

        /// <summary>The activities of the task, bottom first.</summary>
        public static IReadOnlyList<Activity> Activities => Tasks.Snapshot();

        /// <summary>The activity on top of the task (null: the home screen shows).</summary>
        public static Activity CurrentActivity => Tasks.Top;

        /// <summary>The notifications in the status bar, newest first.</summary>
        public static IReadOnlyList<StatusBarNotification> Notifications => NotificationManager.GetActiveNotifications();

        /// <summary>The app's dynamic launcher shortcuts.</summary>
        public static IReadOnlyList<ShortcutInfo> Shortcuts => ((ShortcutManager)GetSystemService(Context.ShortcutService)).DynamicShortcuts.ToList();

        /// <summary>The sounds playing now.</summary>
        public static IReadOnlyList<string> SoundsPlaying => Media.MediaPlayer.Playing();

        /// <summary>True while the vibrator runs.</summary>
        public static bool Vibrating => ((Vibrator)GetSystemService(Context.VibratorService)).Pattern != null;

        /// <summary>True while a wake lock keeps the screen on.</summary>
        public static bool ScreenOn => ((PowerManager)GetSystemService(Context.PowerService)).ScreenOn;

        /// <summary>The last lines of the logcat.</summary>
        public static IReadOnlyList<string> Logcat => Util.Log.Snapshot();

        /// <summary>The folder of the app's files: the data folder, or a temporary one for this process.</summary>
        internal static string FilesRoot => DataFolder ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-standin-" + Environment.ProcessId);

        internal static NotificationManager NotificationManager => (NotificationManager)GetSystemService(Context.NotificationService);

        /// <summary>
        /// Boots the app: creates the application (on the main thread, through its (IntPtr, JniHandleOwnership) or
        /// parameterless constructor), calls OnCreate, then starts the launcher activity (queued before OnCreate runs).
        /// </summary>
        public static Application Boot(Type applicationType, Type launcherActivity)
        {
            if (Application.Context != null) NewProcess();
            if (PackageName == "com.example.app") PackageName = applicationType.Namespace?.ToLowerInvariant() ?? PackageName;
            if (Label == "App") Label = applicationType.Name;
            if (VersionName == "1.0") VersionName = applicationType.Assembly.GetName().Version?.ToString(3) ?? VersionName;
            LauncherActivity = launcherActivity;

            var app = Run(() =>
            {
                var ctor = applicationType.GetConstructor(BindingFlags, null, new[] { typeof(IntPtr), typeof(Runtime.JniHandleOwnership) }, null);
                var created = ctor != null
                    ? (Application)ctor.Invoke(new object[] { IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer })
                    : (Application)Activator.CreateInstance(applicationType, nonPublic: true);

                // As on Android, the launch is pending before the application is created: the launcher activity comes
                // after OnCreate, but before any activity that OnCreate's work starts.
                if (launcherActivity != null) created.StartActivity(created.PackageManager.GetLaunchIntentForPackage(created.PackageName));
                created.OnCreate();
                return created;
            });

            return app;
        }

        /// <summary>
        /// Switches the phone off as an emulator does: on the main thread the dialogs close, the activities finish and
        /// the services stop through their lifecycles, then the application gets OnTerminate (Android calls it on
        /// emulated devices only). What the process still holds is dropped at the next <see cref="Boot"/>.
        /// </summary>
        public static void PowerOff()
        {
            var app = (Application)Application.Context;
            if (app == null) return;
            Run(() =>
            {
                foreach (var dialog in Dialog.Showing.Reverse()) dialog.Dismiss();
                foreach (var activity in Tasks.Snapshot().Reverse()) activity.Finish();
                Services.StopAll();
            });
            WaitForIdle(TimeSpan.FromSeconds(5));
            Run(app.OnTerminate);
        }

        /// <summary>A new process starts: nothing of an earlier app is left (activities, services, receivers, alarms, notifications, sounds, dialogs, crash handlers).</summary>
        private static void NewProcess() => Run(() =>
        {
            Tasks.Clear();
            Services.Clear();
            Broadcasts.Clear();
            if (SystemServices.TryGetValue(Context.AlarmService, out var alarms)) ((AlarmManager)alarms).CancelAll();
            SystemServices.Clear();
            Media.MediaPlayer.StopAll();
            Dialog.DropAll();
            SharedPreferences.Forget();
            Runtime.AndroidEnvironment.Reset();
            LastCrash = null;
        });

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void Run(Action action) => Run(() =>
        {
            action();
            return 0;
        });

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public static T Run<T>(Func<T> function)
        {
            if (Looper.MyLooper() == Looper.MainLooper) return function();

            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try { result = function(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            return error == null ? result : throw new AggregateException(error);
        }

        /// <summary>Waits until the main thread has had nothing to do for a moment (or the timeout passes).</summary>
        public static bool WaitForIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            var quiet = 0;
            while (DateTime.UtcNow < end)
            {
                quiet = Looper.MainLooper.IsIdle ? quiet + 1 : 0;
                if (quiet >= 5) return true;
                Thread.Sleep(20);
            }

            return false;
        }

        /// <summary>The Back key: OnBackPressed of the current activity.</summary>
        public static void Back()
        {
            var top = Tasks.Top;
            if (top != null) new Handler(Looper.MainLooper).Post(top.OnBackPressed);
        }

        /// <summary>Sends a broadcast as the system would (e.g. a hardware button or a boot).</summary>
        public static void Broadcast(Intent intent) => Broadcasts.Send(Application.Context, intent, null);

        /// <summary>Taps a status-bar notification (action -1) or one of its action buttons.</summary>
        public static void TapNotification(int id, int action = -1)
        {
            var posted = Notifications.FirstOrDefault(n => n.Id == id);
            if (posted == null) return;
            var intent = action < 0 ? posted.Notification.ContentIntent : posted.Notification.Actions.ElementAtOrDefault(action)?.ActionIntent;
            if (action < 0 && posted.Notification.Flags.HasFlag(NotificationFlags.AutoCancel)) NotificationManager.Cancel(posted.Tag, id);
            intent?.Send();
        }

        /// <summary>Swipes a notification away: it is removed and its delete intent is sent.</summary>
        public static void DismissNotification(int id)
        {
            var posted = Notifications.FirstOrDefault(n => n.Id == id && n.IsClearable);
            if (posted == null) return;
            NotificationManager.Cancel(posted.Tag, id);
            posted.Notification.DeleteIntent?.Send();
        }

        /// <summary>
        /// Sets the answer the user gives for a permission (default: granted); a refusal with "don't ask again" makes
        /// Android stop showing the rationale for it.
        /// </summary>
        public static void SetPermission(string permission, bool granted, bool neverAskAgain = false)
        {
            Answers[permission] = granted;
            NeverAskAgain[permission] = !granted && neverAskAgain;
        }

        /// <summary>Switches the Wi-Fi: connected to a network (with the given name and address) or off.</summary>
        public static void SetWifi(bool connected, string ssid = null, string address = null) =>
            ((Net.Wifi.WifiManager)GetSystemService(Context.WifiService)).Set(connected, ssid, address == null ? null : IPAddress.Parse(address));

        /// <summary>Sets the call state of the phone (a ringing call with its number, off hook, idle).</summary>
        public static void SetCallState(Telephony.CallState state, string number = null) =>
            ((Telephony.TelephonyManager)GetSystemService(Context.TelephonyService)).Set(state, number);

        /// <summary>
        /// A permission with no answer set counts as granted here. On Android, dangerous runtime
        /// permissions start out denied until the user grants them.
        /// </summary>
        internal static bool IsGranted(string permission) => !Answers.TryGetValue(permission, out var granted) || granted;

        /// <summary>
        /// This is true for any refused permission not marked "don't ask again", whether or not the
        /// app has asked before. Android's shouldShowRequestPermissionRationale gives false until
        /// the user has refused a request once.
        /// </summary>
        internal static bool ShowsRationale(string permission) => !IsGranted(permission) && !(NeverAskAgain.TryGetValue(permission, out var never) && never);

        internal static void OnCrash(Exception exception) => LastCrash = exception;

        internal static Java.Lang.Object GetSystemService(string name) => SystemServices.GetOrAdd(name, n => n switch
        {
            Context.ActivityService => new ActivityManager(),
            Context.AlarmService => new AlarmManager(),
            Context.AppOpsService => new AppOpsManager(),
            Context.AudioService => new Media.AudioManager(),
            Context.ConnectivityService => new Net.ConnectivityManager(),
            Context.DevicePolicyService => new Admin.DevicePolicyManager(),
            Context.NotificationService => new NotificationManager(),
            Context.PowerService => new PowerManager(),
            Context.ShortcutService => new ShortcutManager(),
            Context.TelecomService => new Telecom.TelecomManager(),
            Context.TelephonyService => new Telephony.TelephonyManager(),
            Context.VibratorService => new Vibrator(),
            Context.WifiService => new Net.Wifi.WifiManager(),
            _ => null,
        });

        private const System.Reflection.BindingFlags BindingFlags =
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
    }
}

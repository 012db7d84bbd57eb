// Stand-in for Android.App ActivityManager and AppOpsManager (Mono.Android): the app's importance follows its
// activities (foreground while one is resumed, else foreground service or cached); the overlay app-op follows the
// device's answer table.
namespace Android.App
{
    public enum Importance
    {
        Foreground = 100,
        ForegroundService = 125,
        Visible = 200,
        Service = 300,
        Cached = 400,
        Gone = 1000,
    }

    /// <summary>Information about the app's process.</summary>
    public sealed class ActivityManager : Java.Lang.Object
    {
        internal ActivityManager() { }

        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            outState.Importance = AndroidRuntime.Tasks.HasResumed ? Importance.Foreground
                : AndroidRuntime.Services.HasForeground ? Importance.ForegroundService
                : Importance.Cached;
        }

        /// <summary>Information about a running process.</summary>
        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }
    }

    public enum AppOpsManagerMode
    {
        Allowed = 0,
        Ignored = 1,
        Errored = 2,
        Default = 3,
    }

    /// <summary>App-ops of the app.</summary>
    public sealed class AppOpsManager : Java.Lang.Object
    {
        internal AppOpsManager() { }

        public AppOpsManagerMode CheckOp(string op, int uid, string packageName) =>
            op == "android:system_alert_window" && !AndroidRuntime.IsGranted(Manifest.Permission.SystemAlertWindow)
                ? AppOpsManagerMode.Ignored
                : AppOpsManagerMode.Allowed;
    }
}

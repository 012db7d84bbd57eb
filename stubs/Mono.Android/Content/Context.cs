// Stand-in for Android.Content.Context and ContextWrapper (Mono.Android): one app process, so every context reaches
// the same runtime (Android.App.AndroidRuntime): system services, receivers and broadcasts, activities and services,
// shared preferences, permission checks (the device's answer table), resources, assets and the app's folders.
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Content
{
    /// <summary>The interface to the application environment.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string AppOpsService = "appops";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string DevicePolicyService = "device_policy";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string ShortcutService = "shortcut";
        public const string TelecomService = "telecom";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";
        public const string WifiService = "wifi";

        private Resources.Theme _theme;

        protected Context() { }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer) { }

        public virtual Context ApplicationContext => Application.Context;

        public virtual string PackageName => AndroidRuntime.PackageName;

        public virtual PackageManager PackageManager => AndroidRuntime.Packages;

        public virtual ApplicationInfo ApplicationInfo => AndroidRuntime.Packages.AppInfo;

        public virtual Resources Resources => AndroidRuntime.AppResources;

        public virtual AssetManager Assets => AndroidRuntime.AppAssets;

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Resources.Theme Theme => _theme ??= Resources.NewTheme();

        public virtual void SetTheme(int resid) => Theme.ApplyStyle(resid, true);

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            LayoutInflaterService => Views.LayoutInflater.From(this),
            InputMethodService => new Views.InputMethods.InputMethodManager(),
            _ => AndroidRuntime.GetSystemService(name),
        };

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            AndroidRuntime.Broadcasts.Register(this, receiver, filter);
            // This stub always returns null; Android returns the current sticky intent that
            // matches the filter, if there is one.
            return null;
        }

        /// <summary>Registers a receiver that only senders holding <paramref name="broadcastPermission" /> reach; on the stand-in
        /// phone the one outside sender, the push service the phone plays, holds it.</summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, string broadcastPermission, Android.OS.Handler scheduler) => RegisterReceiver(receiver, filter);

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => AndroidRuntime.Broadcasts.Unregister(receiver);

        public virtual void SendBroadcast(Intent intent) => AndroidRuntime.Broadcasts.Send(this, intent, null);

        public virtual void SendOrderedBroadcast(Intent intent, string receiverPermission) => AndroidRuntime.Broadcasts.Send(this, intent, receiverPermission);

        public virtual void StartActivity(Intent intent) => AndroidRuntime.Tasks.Start(this, intent, null, -1);

        public virtual ComponentName StartService(Intent service) => AndroidRuntime.Services.Start(service);

        public virtual ComponentName StartForegroundService(Intent service) => AndroidRuntime.Services.Start(service);

        public virtual bool StopService(Intent name) => AndroidRuntime.Services.Stop(name);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual Permission CheckSelfPermission(string permission) =>
            AndroidRuntime.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>The app's folder on external storage (below the app's data folder).</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(AndroidRuntime.FilesRoot, "external", type ?? string.Empty);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Graphics.Drawables.Drawable GetDrawable(int id) => Graphics.Drawables.Drawable.Create(this, id);

        public string GetString(int resId) => Resources.GetString(resId);

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(attrs?.Length ?? 0);
    }

    /// <summary>A context that is a stand-in for another.</summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext) => BaseContext = baseContext;

        protected ContextWrapper() { }

        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context BaseContext { get; private set; }

        protected virtual void AttachBaseContext(Context @base) => BaseContext = @base;
    }

    /// <summary>The access to content providers (settings here).</summary>
    public sealed class ContentResolver : Java.Lang.Object { }

    /// <summary>How a preference or file is shared.</summary>
    public enum FileCreationMode
    {
        Private = 0,
    }

    /// <summary>Thrown when no activity is found to handle an intent.</summary>
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

// Stand-in for Android.Content.PM (Mono.Android): the app's one package (name, version and label from the host,
// AndroidRuntime), permission results, component enabled states, the launch intent (the launcher activity the host
// booted), dynamic launcher shortcuts kept for the device screen, and the activity attribute enums.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics.Drawables;

namespace Android.Content.PM
{
    /// <summary>The result of a permission check.</summary>
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ComponentEnabledState
    {
        Default = 0,
        Enabled = 1,
        Disabled = 2,
    }

    [Flags]
    public enum ComponentEnableOption
    {
        DontKillApp = 1,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Locked = 14,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    /// <summary>Information about an installed package.</summary>
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }
    }

    /// <summary>Information about an application.</summary>
    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName => AndroidRuntime.PackageName;

        public string LoadLabel(PackageManager pm) => AndroidRuntime.Label;
    }

    /// <summary>Information about the packages installed on the device: here, the app alone.</summary>
    public class PackageManager : Java.Lang.Object
    {
        private readonly Dictionary<string, ComponentEnabledState> _states = new Dictionary<string, ComponentEnabledState>();

        internal ApplicationInfo AppInfo { get; } = new ApplicationInfo();

        /// <summary>True when the app is exempt from having unused permissions revoked (the device's answer table).</summary>
        public bool IsAutoRevokeWhitelisted => AndroidRuntime.IsGranted(AndroidRuntime.AutoRevokeExemption);

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            packageName == AndroidRuntime.PackageName
                ? new PackageInfo { PackageName = packageName, VersionName = AndroidRuntime.VersionName }
                : throw new NameNotFoundException(packageName);

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != AndroidRuntime.PackageName || AndroidRuntime.LauncherActivity == null) return null;

            var intent = new Intent(Application.Context, AndroidRuntime.LauncherActivity);
            intent.SetAction(Intent.ActionMain);
            intent.AddFlags(ActivityFlags.NewTask);
            return intent;
        }

        public void SetComponentEnabledSetting(ComponentName componentName, ComponentEnabledState newState, ComponentEnableOption flags)
        {
            lock (_states) _states[componentName.ClassName] = newState;
        }

        internal bool IsDisabled(string className)
        {
            lock (_states) return _states.TryGetValue(className, out var state) && state == ComponentEnabledState.Disabled;
        }

        /// <summary>Thrown for a package that is not installed.</summary>
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    /// <summary>A launcher shortcut.</summary>
    public class ShortcutInfo : Java.Lang.Object
    {
        private ShortcutInfo() { }

        public string Id { get; private set; }

        public string ShortLabel { get; private set; }

        public string LongLabel { get; private set; }

        public Intent Intent { get; private set; }

        public Icon Icon { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly ShortcutInfo _info = new ShortcutInfo();

            public Builder(Context context, string id) => _info.Id = id;

            public Builder SetShortLabel(string shortLabel)
            {
                _info.ShortLabel = shortLabel;
                return this;
            }

            public Builder SetLongLabel(string longLabel)
            {
                _info.LongLabel = longLabel;
                return this;
            }

            public Builder SetIntent(Intent intent)
            {
                _info.Intent = intent;
                return this;
            }

            public Builder SetIcon(Icon icon)
            {
                _info.Icon = icon;
                return this;
            }

            public ShortcutInfo Build() => _info;
        }
    }

    /// <summary>The launcher's dynamic shortcuts of the app; the device shows and taps them.</summary>
    public class ShortcutManager : Java.Lang.Object
    {
        private IList<ShortcutInfo> _shortcuts = new List<ShortcutInfo>();

        public IList<ShortcutInfo> DynamicShortcuts
        {
            get
            {
                lock (this) return new List<ShortcutInfo>(_shortcuts);
            }
        }

        public bool SetDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList)
        {
            lock (this) _shortcuts = new List<ShortcutInfo>(shortcutInfoList);
            return true;
        }

        public void RemoveAllDynamicShortcuts()
        {
            lock (this) _shortcuts = new List<ShortcutInfo>();
        }
    }
}

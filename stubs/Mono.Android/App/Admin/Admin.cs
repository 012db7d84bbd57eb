// Stand-in for Android.App.Admin (Mono.Android): device administrators. Adding one goes through the system screen
// ACTION_ADD_DEVICE_ADMIN (answered from the device's table under BIND_DEVICE_ADMIN), which activates the receiver and
// sends it DEVICE_ADMIN_ENABLED; removing sends DEVICE_ADMIN_DISABLED; the receiver turns these into OnEnabled/OnDisabled.
using System.Collections.Generic;
using Android.Content;

namespace Android.App.Admin
{
    /// <summary>The device policies and their active administrators.</summary>
    public class DevicePolicyManager : Java.Lang.Object
    {
        public const string ActionAddDeviceAdmin = "android.app.action.ADD_DEVICE_ADMIN";
        public const string ActionDeviceAdminEnabled = "android.app.action.DEVICE_ADMIN_ENABLED";
        public const string ActionDeviceAdminDisabled = "android.app.action.DEVICE_ADMIN_DISABLED";
        public const string ExtraDeviceAdmin = "android.app.extra.DEVICE_ADMIN";
        public const string ExtraAddExplanation = "android.app.extra.ADD_EXPLANATION";

        private readonly HashSet<ComponentName> _active = new HashSet<ComponentName>();

        internal DevicePolicyManager() { }

        public bool IsAdminActive(ComponentName admin)
        {
            lock (_active) return _active.Contains(admin);
        }

        public void RemoveActiveAdmin(ComponentName admin)
        {
            lock (_active)
            {
                if (!_active.Remove(admin)) return;
            }

            Application.Context.SendBroadcast(new Intent(ActionDeviceAdminDisabled) { Component = admin });
        }

        /// <summary>The system screen that asks the user to activate an administrator.</summary>
        internal Result Add(Intent request)
        {
            var admin = request.GetExtra<ComponentName>(ExtraDeviceAdmin);
            if (admin == null || !AndroidRuntime.IsGranted(Manifest.Permission.BindDeviceAdmin)) return Result.Canceled;

            lock (_active)
            {
                if (!_active.Add(admin)) return Result.Ok;
            }

            Application.Context.SendBroadcast(new Intent(ActionDeviceAdminEnabled) { Component = admin });
            return Result.Ok;
        }
    }

    /// <summary>The receiver of device administration events.</summary>
    public class DeviceAdminReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            switch (intent.Action)
            {
                case DevicePolicyManager.ActionDeviceAdminEnabled:
                    OnEnabled(context, intent);
                    break;
                case DevicePolicyManager.ActionDeviceAdminDisabled:
                    OnDisabled(context, intent);
                    break;
            }
        }

        public virtual void OnEnabled(Context context, Intent intent) { }

        public virtual void OnDisabled(Context context, Intent intent) { }
    }
}

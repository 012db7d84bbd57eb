/*
 * Builds a static catalogue of Android permissions as IPermission objects. Each property looks up,
 * or first stores, one instance in a shared, lazily created concurrent dictionary, using the
 * property's own name as the key. Most manifest permissions are stored as NormalPermission and a
 * second group as DangerousPermission. Four entries are SpecialPermission objects, each built from
 * an Intent factory and a grant check that both take a Context. The overlay entry's check goes
 * through Settings_CanDrawOverlays, which branches on SDK level and on API 26 hands off to a
 * variant that may sleep and poll.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Permissions;
using System;
using System.Collections.Concurrent;
using System.Threading;
using IPermission = MiroNor.Common.Application.Permissions.IPermission;

namespace MiroNor.Common.Droid.Application.Permissions
{
    /// <summary>
    /// Adds no members to NormalPermission and differs only in its runtime type. Because it derives
    /// from NormalPermission, a type test for NormalPermission also matches it, so code that tells
    /// the two apart must test for DangerousPermission first.
    /// </summary>
    public class DangerousPermission : NormalPermission
    {
        /// <summary>
        /// Internal, so only this assembly can create instances. The null checks on id and name are
        /// done by the base constructor.
        /// </summary>
        internal DangerousPermission(string id, string name)
            : base(id, name)
        { }
    }

    /// <summary>
    /// An immutable pair of a platform permission string and a display name. Both are set once in
    /// the constructor and never change afterwards.
    /// </summary>
    public class NormalPermission : IPermission
    {
        /// <summary>
        /// Throws ArgumentNullException for a null id or name, so every instance carries non-null
        /// values. Empty strings are not rejected and are stored as given.
        /// </summary>
        internal NormalPermission([NotNull] string id, [NotNull] string name)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// The string handed to the platform, usually an Android.Manifest.Permission constant. It
        /// is distinct from the dictionary key in Permission, which is the property name.
        /// </summary>
        public string Id { get; }
        public string Name { get; }
    }

    /// <summary>
    /// Every property calls GetOrAdd with its own name as the key, so repeated reads of one
    /// property return the instance stored first, and two reads compare equal by reference. Most
    /// properties use the GetOrAdd overload that takes a ready value. That means a new permission
    /// object, with its arguments evaluated, is built on every read even when the key already
    /// exists, and only the stored one is returned.
    /// </summary>
    public static class Permission
    {
        /// <summary>
        /// Lazy with its parameterless constructor creates the dictionary on the first access to
        /// Value, with thread-safe initialisation by default. As a result, all properties on all
        /// threads share a single dictionary.
        /// </summary>
        private static readonly Lazy<ConcurrentDictionary<string, IPermission>> Permissions = new Lazy<ConcurrentDictionary<string, IPermission>>();

        public static IPermission AccessLocationExtraCommands
        {
            // The key here is the string AccessLocationExtraCommands, while the stored Id is the
            // manifest constant. Renaming a property therefore changes its key but not its Id.
            get { return Permissions.Value.GetOrAdd(nameof(AccessLocationExtraCommands), new NormalPermission(global::Android.Manifest.Permission.AccessLocationExtraCommands, "Access location extra commands")); }
        }
        public static IPermission AccessNetworkState
        {
            get { return Permissions.Value.GetOrAdd(nameof(AccessNetworkState), new NormalPermission(global::Android.Manifest.Permission.AccessNetworkState, "Access network state")); }
        }
        public static IPermission Internet
        {
            // The display name comes from nameof, so it is exactly Internet. Bluetooth, Vibrate
            // and Camera follow the same pattern.
            get { return Permissions.Value.GetOrAdd(nameof(Internet), new NormalPermission(global::Android.Manifest.Permission.Internet, nameof(Internet))); }
        }

        public static IPermission AccessWifiState
        {
            get { return Permissions.Value.GetOrAdd(nameof(AccessWifiState), new NormalPermission(global::Android.Manifest.Permission.AccessWifiState, "Access WiFi state")); }
        }

        public static IPermission ChangeWifiState
        {
            get { return Permissions.Value.GetOrAdd(nameof(ChangeWifiState), new NormalPermission(global::Android.Manifest.Permission.ChangeWifiState, "Change WiFi state")); }
        }

        public static IPermission DisableKeyguard
        {
            get { return Permissions.Value.GetOrAdd(nameof(DisableKeyguard), new NormalPermission(global::Android.Manifest.Permission.DisableKeyguard, "Disable keyguard")); }
        }

        public static IPermission ReceiveBootCompleted
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReceiveBootCompleted), new NormalPermission(global::Android.Manifest.Permission.ReceiveBootCompleted, "Receive boot completed")); }
        }

        public static IPermission WakeLock
        {
            get { return Permissions.Value.GetOrAdd(nameof(WakeLock), new NormalPermission(global::Android.Manifest.Permission.WakeLock, "Wake lock")); }
        }

        public static IPermission GcmReceive
        {
            // The id is a literal string rather than a member of Android.Manifest.Permission, so
            // the compiler cannot tie it to a binding constant. WriteSyncSettings and
            // AccessBackgroundLocation are built the same way.
            get { return Permissions.Value.GetOrAdd(nameof(GcmReceive), new NormalPermission("com.google.android.c2dm.permission.RECEIVE", "GCM receive")); }
        }

        public static IPermission Bluetooth
        {
            get { return Permissions.Value.GetOrAdd(nameof(Bluetooth), new NormalPermission(global::Android.Manifest.Permission.Bluetooth, nameof(Bluetooth))); }
        }

        public static IPermission BluetoothAdmin
        {
            get { return Permissions.Value.GetOrAdd(nameof(BluetoothAdmin), new NormalPermission(global::Android.Manifest.Permission.BluetoothAdmin, "Bluetooth admin")); }
        }

        public static IPermission BroadcastSticky
        {
            get { return Permissions.Value.GetOrAdd(nameof(BroadcastSticky), new NormalPermission(global::Android.Manifest.Permission.BroadcastSticky, "Broadcast sticky")); }
        }

        public static IPermission ChangeNetworkState
        {
            get { return Permissions.Value.GetOrAdd(nameof(ChangeNetworkState), new NormalPermission(global::Android.Manifest.Permission.ChangeNetworkState, "Change network state")); }
        }

        public static IPermission ChangeWifiMulticastState
        {
            get { return Permissions.Value.GetOrAdd(nameof(ChangeWifiMulticastState), new NormalPermission(global::Android.Manifest.Permission.ChangeWifiMulticastState, "Change Wifi multicast state")); }
        }

        public static IPermission ExpandStatusBar
        {
            get { return Permissions.Value.GetOrAdd(nameof(ExpandStatusBar), new NormalPermission(global::Android.Manifest.Permission.ExpandStatusBar, "Expand status bar")); }
        }

        public static IPermission GetPackageSize
        {
            get { return Permissions.Value.GetOrAdd(nameof(GetPackageSize), new NormalPermission(global::Android.Manifest.Permission.GetPackageSize, "Get package size")); }
        }

        public static IPermission InstallShortcut
        {
            get { return Permissions.Value.GetOrAdd(nameof(InstallShortcut), new NormalPermission(global::Android.Manifest.Permission.InstallShortcut, "Install shortcut")); }
        }

        public static IPermission KillBackgroundProcesses
        {
            get { return Permissions.Value.GetOrAdd(nameof(KillBackgroundProcesses), new NormalPermission(global::Android.Manifest.Permission.KillBackgroundProcesses, "Kill background processes")); }
        }

        public static IPermission ManageOwnCalls
        {
            get { return Permissions.Value.GetOrAdd(nameof(ManageOwnCalls), new NormalPermission(global::Android.Manifest.Permission.ManageOwnCalls, "Manage own calls")); }
        }

        public static IPermission ModifyAudioSettings
        {
            get { return Permissions.Value.GetOrAdd(nameof(ModifyAudioSettings), new NormalPermission(global::Android.Manifest.Permission.ModifyAudioSettings, "Modify audio settings")); }
        }

        public static IPermission Nfc
        {
            get { return Permissions.Value.GetOrAdd(nameof(Nfc), new NormalPermission(global::Android.Manifest.Permission.Nfc, "NFC")); }
        }

        public static IPermission ReadSyncSettings
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReadSyncSettings), new NormalPermission(global::Android.Manifest.Permission.ReadSyncSettings, "Read sync settings")); }
        }

        public static IPermission ReadSyncStats
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReadSyncStats), new NormalPermission(global::Android.Manifest.Permission.ReadSyncStats, "Read sync stats")); }
        }

        public static IPermission ReorderTasks
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReorderTasks), new NormalPermission(global::Android.Manifest.Permission.ReorderTasks, "Reorder tasks")); }
        }

        public static IPermission RequestCompanionRunInBackground
        {
            get { return Permissions.Value.GetOrAdd(nameof(RequestCompanionRunInBackground), new NormalPermission(global::Android.Manifest.Permission.RequestCompanionRunInBackground, "Request companion run in background")); }
        }

        public static IPermission RequestCompanionUseDataInBackground
        {
            get { return Permissions.Value.GetOrAdd(nameof(RequestCompanionUseDataInBackground), new NormalPermission(global::Android.Manifest.Permission.RequestCompanionUseDataInBackground, "Request companion use data in background")); }
        }

        public static IPermission RequestDeletePackages
        {
            get { return Permissions.Value.GetOrAdd(nameof(RequestDeletePackages), new NormalPermission(global::Android.Manifest.Permission.RequestDeletePackages, "Request delete packages")); }
        }

        /// <summary>
        /// Uses the same manifest id as IgnoreBatteryOptimizationSettings but a different key. The
        /// two properties therefore hold separate objects with equal Ids: a NormalPermission here
        /// and a SpecialPermission there.
        /// </summary>
        public static IPermission RequestIgnoreBatteryOptimizations
        {
            get { return Permissions.Value.GetOrAdd(nameof(RequestIgnoreBatteryOptimizations), new NormalPermission(global::Android.Manifest.Permission.RequestIgnoreBatteryOptimizations, "Request ignore battery optimizations")); }
        }

        public static IPermission SetAlarm
        {
            get { return Permissions.Value.GetOrAdd(nameof(SetAlarm), new NormalPermission(global::Android.Manifest.Permission.SetAlarm, "Set alarm")); }
        }

        public static IPermission SetWallpaper
        {
            get { return Permissions.Value.GetOrAdd(nameof(SetWallpaper), new NormalPermission(global::Android.Manifest.Permission.SetWallpaper, "Set wallpaper")); }
        }

        public static IPermission SetWallpaperHints
        {
            get { return Permissions.Value.GetOrAdd(nameof(SetWallpaperHints), new NormalPermission(global::Android.Manifest.Permission.SetWallpaperHints, "Set wallpaper hints")); }
        }

        public static IPermission TransmitIr
        {
            get { return Permissions.Value.GetOrAdd(nameof(TransmitIr), new NormalPermission(global::Android.Manifest.Permission.TransmitIr, "Transmit IR")); }
        }

        public static IPermission UseFingerprint
        {
            get { return Permissions.Value.GetOrAdd(nameof(UseFingerprint), new NormalPermission(global::Android.Manifest.Permission.UseFingerprint, "Use fingerprint")); }
        }

        public static IPermission Vibrate
        {
            get { return Permissions.Value.GetOrAdd(nameof(Vibrate), new NormalPermission(global::Android.Manifest.Permission.Vibrate, nameof(Vibrate))); }
        }

        public static IPermission WriteSyncSettings
        {
            // A literal id, handled like GcmReceive, and stored as a NormalPermission under the
            // key WriteSyncSettings.
            get { return Permissions.Value.GetOrAdd(nameof(WriteSyncSettings), new NormalPermission("android.permission.WRITE_SYNC_SETTINGS", "Write sync settings")); }
        }

        public static IPermission ReadSms
        {
            // From here down to ReceiveMms, each property stores a DangerousPermission instead of
            // a NormalPermission. The key, Id and Name are formed the same way; only the runtime
            // type differs.
            get { return Permissions.Value.GetOrAdd(nameof(ReadSms), new DangerousPermission(global::Android.Manifest.Permission.ReadSms, "Read SMS")); }
        }

        public static IPermission ReceiveSms
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReceiveSms), new DangerousPermission(global::Android.Manifest.Permission.ReceiveSms, "Receive SMS")); }
        }
        public static IPermission WriteSms
        {
            get { return Permissions.Value.GetOrAdd(nameof(WriteSms), new DangerousPermission(global::Android.Manifest.Permission.WriteSms, "Write SMS")); }
        }
        public static IPermission SendSms
        {
            get { return Permissions.Value.GetOrAdd(nameof(SendSms), new DangerousPermission(global::Android.Manifest.Permission.SendSms, "Send SMS")); }
        }

        public static IPermission ReadPhoneState
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReadPhoneState), new DangerousPermission(global::Android.Manifest.Permission.ReadPhoneState, "Read phone state")); }
        }
        public static IPermission WriteExternalStorage
        {
            get { return Permissions.Value.GetOrAdd(nameof(WriteExternalStorage), new DangerousPermission(global::Android.Manifest.Permission.WriteExternalStorage, "Write external storage")); }
        }
        public static IPermission ReadExternalStorage
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReadExternalStorage), new DangerousPermission(global::Android.Manifest.Permission.ReadExternalStorage, "Read external storage")); }
        }

        public static IPermission ReadCalendar
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReadCalendar), new DangerousPermission(global::Android.Manifest.Permission.ReadCalendar, "Read calendar")); }
        }
        public static IPermission WriteCalendar
        {
            get { return Permissions.Value.GetOrAdd(nameof(WriteCalendar), new DangerousPermission(global::Android.Manifest.Permission.WriteCalendar, "Write calendar")); }
        }

        public static IPermission ReadCallLog
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReadCallLog), new DangerousPermission(global::Android.Manifest.Permission.ReadCallLog, "Read call log")); }
        }
        public static IPermission WriteCallLog
        {
            get { return Permissions.Value.GetOrAdd(nameof(WriteCallLog), new DangerousPermission(global::Android.Manifest.Permission.WriteCallLog, "Write call log")); }
        }
        public static IPermission ProcessOutgoingCalls
        {
            get { return Permissions.Value.GetOrAdd(nameof(ProcessOutgoingCalls), new DangerousPermission(global::Android.Manifest.Permission.ProcessOutgoingCalls, "Process outgoing calls")); }
        }
        public static IPermission Camera
        {
            get { return Permissions.Value.GetOrAdd(nameof(Camera), new DangerousPermission(global::Android.Manifest.Permission.Camera, nameof(Camera))); }
        }

        public static IPermission ReadContacts
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReadContacts), new DangerousPermission(global::Android.Manifest.Permission.ReadContacts, "Read contacts")); }
        }
        public static IPermission WriteContacts
        {
            get { return Permissions.Value.GetOrAdd(nameof(WriteContacts), new DangerousPermission(global::Android.Manifest.Permission.WriteContacts, "Write contacts")); }
        }
        public static IPermission GetAccounts
        {
            get { return Permissions.Value.GetOrAdd(nameof(GetAccounts), new DangerousPermission(global::Android.Manifest.Permission.GetAccounts, "Get accounts")); }
        }

        public static IPermission AccessFineLocation
        {
            get { return Permissions.Value.GetOrAdd(nameof(AccessFineLocation), new DangerousPermission(global::Android.Manifest.Permission.AccessFineLocation, "Access fine location")); }
        }
        public static IPermission AccessCoarseLocation
        {
            get { return Permissions.Value.GetOrAdd(nameof(AccessCoarseLocation), new DangerousPermission(global::Android.Manifest.Permission.AccessCoarseLocation, "Access coarse location")); }
        }
        public static IPermission AccessBackgroundLocation
        {
            // Another literal id, stored as a DangerousPermission under the key
            // AccessBackgroundLocation.
            get { return Permissions.Value.GetOrAdd(nameof(AccessBackgroundLocation), new DangerousPermission("android.permission.ACCESS_BACKGROUND_LOCATION", "Access background location")); }
        }

        public static IPermission RecordAudio
        {
            get { return Permissions.Value.GetOrAdd(nameof(RecordAudio), new DangerousPermission(global::Android.Manifest.Permission.RecordAudio, "Record audio")); }
        }

        public static IPermission ReadPhoneNumbers
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReadPhoneNumbers), new DangerousPermission(global::Android.Manifest.Permission.ReadPhoneNumbers, "Read phone numbers")); }
        }
        public static IPermission CallPhone
        {
            get { return Permissions.Value.GetOrAdd(nameof(CallPhone), new DangerousPermission(global::Android.Manifest.Permission.CallPhone, "Call phone")); }
        }
        public static IPermission AnswerPhoneCalls
        {
            get { return Permissions.Value.GetOrAdd(nameof(AnswerPhoneCalls), new DangerousPermission(global::Android.Manifest.Permission.AnswerPhoneCalls, "Answer phone calls")); }
        }
        public static IPermission AddVoicemail
        {
            get { return Permissions.Value.GetOrAdd(nameof(AddVoicemail), new DangerousPermission(global::Android.Manifest.Permission.AddVoicemail, "Add voicemail")); }
        }
        public static IPermission UseSip
        {
            get { return Permissions.Value.GetOrAdd(nameof(UseSip), new DangerousPermission(global::Android.Manifest.Permission.UseSip, "Use SIP")); }
        }

        public static IPermission BodySensors
        {
            get { return Permissions.Value.GetOrAdd(nameof(BodySensors), new DangerousPermission(global::Android.Manifest.Permission.BodySensors, "Body sensors")); }
        }
        public static IPermission ReceiveWapPush
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReceiveWapPush), new DangerousPermission(global::Android.Manifest.Permission.ReceiveWapPush, "Receive WAP push")); }
        }
        public static IPermission ReceiveMms
        {
            get { return Permissions.Value.GetOrAdd(nameof(ReceiveMms), new DangerousPermission(global::Android.Manifest.Permission.ReceiveMms, "Receive MMS")); }
        }

        public static IPermission SystemAlertWindow
        {
            get
            {
                // Unlike the other properties, this one passes a factory lambda to GetOrAdd. The
                // SpecialPermission and its delegates are therefore built only when the key is
                // absent. With concurrent first reads, ConcurrentDictionary may still run the
                // factory more than once, but it keeps only one result. The Intent carries the
                // overlay-settings action and a package URI built from the context it receives;
                // for a package named a.b, the data is package:a.b. The grant check is the
                // Settings_CanDrawOverlays method group.
                return Permissions.Value.GetOrAdd(nameof(SystemAlertWindow),
                    key => new SpecialPermission(global::Android.Manifest.Permission.SystemAlertWindow, "System alert window",
                        context =>
                            new Intent("android.settings.action.MANAGE_OVERLAY_PERMISSION",
                                global::Android.Net.Uri.Parse("package:" + context.PackageName)),
                        Settings_CanDrawOverlays));
            }
        }

        public static IPermission AccessNotificationPolicy
        {
            get
            {
                // The Intent factory ignores its context and sets only an action. The grant check,
                // by contrast, relies on the context supplied by whoever evaluates the permission.
                return Permissions.Value.GetOrAdd(nameof(AccessNotificationPolicy),
                    new SpecialPermission(global::Android.Manifest.Permission.AccessNotificationPolicy, "Access notification policy",
                        context => new Intent("android.settings.NOTIFICATION_POLICY_ACCESS_SETTINGS"),
                        context =>
                        {
                            // Casts the notification service obtained from the passed context and
                            // reads IsNotificationPolicyAccessGranted from it.
                            NotificationManager manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                            return manager.IsNotificationPolicyAccessGranted;
                        }));
            }
        }

        public static IPermission IgnoreBatteryOptimizationSettings
        {
            get
            {
                // The display name comes from Resources.Strings and, like the rest of the
                // arguments, is evaluated on every read of this property, before GetOrAdd decides
                // whether to keep the new object.
                return Permissions.Value.GetOrAdd(nameof(IgnoreBatteryOptimizationSettings),
                    new SpecialPermission(global::Android.Manifest.Permission.RequestIgnoreBatteryOptimizations, Resources.Strings.RequestIgnoreBatteryOptimizations,
                        context => new Intent("android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS"),
                        context =>
                        {
                            // This check ignores its context parameter. It queries PowerManager
                            // through the application-wide context, using that context's own
                            // package name.
                            PowerManager manager = (PowerManager)global::Android.App.Application.Context.GetSystemService(Context.PowerService);
                            return manager.IsIgnoringBatteryOptimizations(global::Android.App.Application.Context.PackageName);
                        }));
            }
        }

        public static IPermission WhiteListAutoRevokePermission
        {
            get
            {
                // The Id is the same string used below as the intent action, not a value from
                // Android.Manifest.Permission, so code reading Id gets this action string for this
                // entry.
                return Permissions.Value.GetOrAdd(nameof(WhiteListAutoRevokePermission),
                    new SpecialPermission("android.intent.action.AUTO_REVOKE_PERMISSIONS", Resources.Strings.ActionAutoRevokePermissions,
                        context =>
                        {
                            var intent = new Intent();
                            intent.SetAction("android.intent.action.AUTO_REVOKE_PERMISSIONS");
                            // The package comes from the application context, not from the
                            // lambda's context argument. For a package a.b, the data is
                            // package:a.b.
                            intent.SetData(global::Android.Net.Uri.Parse("package:" + global::Android.App.Application.Context.PackageName));
                            return intent;
                        },
                        context => context.PackageManager.IsAutoRevokeWhitelisted));
            }
        }

        /// <summary>
        /// Branches on SDK level. Below API 23 (M) it returns true without asking the system. On
        /// exactly API 26 (O) it delegates to the polling variant. Every other level from 23 up
        /// returns Settings.CanDrawOverlays directly, so API 25 and API 27 both take the last line
        /// and only API 26 takes the middle branch.
        /// </summary>
        internal static bool Settings_CanDrawOverlays(Context context)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return true;
            }
            if (Build.VERSION.SdkInt == BuildVersionCodes.O)
            {
                // workaround for O preview
                return Settings_CanDrawOverlays_O_Preview(context);
            }
            return Settings.CanDrawOverlays(context);
        }

        /// <summary>
        /// Returns true at once if the direct check passes. Otherwise it reads the app-op mode: any
        /// mode other than Ignored returns a second direct check, while Ignored starts a poll. Any
        /// exception from the service lookup, the cast, the op check or the polling is caught and
        /// yields false.
        /// </summary>
        internal static bool Settings_CanDrawOverlays_O_Preview(Context context)
        {
            if (Settings.CanDrawOverlays(context))
            {
                return true;
            }
            try
            {
                AppOpsManager mgr = (AppOpsManager)context.GetSystemService(Context.AppOpsService);
                // Binder.CallingUid is the uid of the current binder caller, which outside a
                // binder transaction is this process's own uid.
                if (mgr.CheckOp("android:system_alert_window", Binder.CallingUid, context.PackageName) != (AppOpsManagerMode.Ignored))
                {
                    return Settings.CanDrawOverlays(context);
                }
                // Each attempt sleeps before checking, so the first check in the loop comes 10 ms
                // after the op check. Ten failed attempts block the calling thread for about 100
                // ms of sleep before false is returned.
                for (int attempts = 0; attempts < 10; attempts++)
                {
                    Thread.Sleep(10);
                    if (Settings.CanDrawOverlays(context))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}

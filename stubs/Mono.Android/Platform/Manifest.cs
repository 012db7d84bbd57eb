// Stand-in for Android.Manifest.Permission (Mono.Android): the permission names the app's catalogue refers to.
namespace Android
{
    /// <summary>Constants of the platform manifest.</summary>
    public static class Manifest
    {
        /// <summary>Names of platform permissions.</summary>
        public static class Permission
        {
            /// <summary>
            /// Only a subset of Android's permission names is defined in this stub; the names that
            /// are here carry the same strings as the platform's constants, including those that
            /// are not prefixed with android.permission.
            /// </summary>
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessLocationExtraCommands = "android.permission.ACCESS_LOCATION_EXTRA_COMMANDS";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string AccessNotificationPolicy = "android.permission.ACCESS_NOTIFICATION_POLICY";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string AddVoicemail = "com.android.voicemail.permission.ADD_VOICEMAIL";
            public const string AnswerPhoneCalls = "android.permission.ANSWER_PHONE_CALLS";
            public const string BindDeviceAdmin = "android.permission.BIND_DEVICE_ADMIN";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BodySensors = "android.permission.BODY_SENSORS";
            public const string BroadcastSticky = "android.permission.BROADCAST_STICKY";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string Camera = "android.permission.CAMERA";
            public const string ChangeNetworkState = "android.permission.CHANGE_NETWORK_STATE";
            public const string ChangeWifiMulticastState = "android.permission.CHANGE_WIFI_MULTICAST_STATE";
            public const string ChangeWifiState = "android.permission.CHANGE_WIFI_STATE";
            public const string DisableKeyguard = "android.permission.DISABLE_KEYGUARD";
            public const string ExpandStatusBar = "android.permission.EXPAND_STATUS_BAR";
            public const string GetAccounts = "android.permission.GET_ACCOUNTS";
            public const string GetPackageSize = "android.permission.GET_PACKAGE_SIZE";
            public const string InstallShortcut = "com.android.launcher.permission.INSTALL_SHORTCUT";
            public const string Internet = "android.permission.INTERNET";
            public const string KillBackgroundProcesses = "android.permission.KILL_BACKGROUND_PROCESSES";
            public const string ManageOwnCalls = "android.permission.MANAGE_OWN_CALLS";
            public const string ModifyAudioSettings = "android.permission.MODIFY_AUDIO_SETTINGS";
            public const string Nfc = "android.permission.NFC";
            public const string ProcessOutgoingCalls = "android.permission.PROCESS_OUTGOING_CALLS";
            public const string ReadCalendar = "android.permission.READ_CALENDAR";
            public const string ReadCallLog = "android.permission.READ_CALL_LOG";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadPhoneNumbers = "android.permission.READ_PHONE_NUMBERS";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string ReadSms = "android.permission.READ_SMS";
            public const string ReadSyncSettings = "android.permission.READ_SYNC_SETTINGS";
            public const string ReadSyncStats = "android.permission.READ_SYNC_STATS";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
            public const string ReceiveMms = "android.permission.RECEIVE_MMS";
            public const string ReceiveSms = "android.permission.RECEIVE_SMS";
            public const string ReceiveWapPush = "android.permission.RECEIVE_WAP_PUSH";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string ReorderTasks = "android.permission.REORDER_TASKS";
            public const string RequestCompanionRunInBackground = "android.permission.REQUEST_COMPANION_RUN_IN_BACKGROUND";
            public const string RequestCompanionUseDataInBackground = "android.permission.REQUEST_COMPANION_USE_DATA_IN_BACKGROUND";
            public const string RequestDeletePackages = "android.permission.REQUEST_DELETE_PACKAGES";
            public const string RequestIgnoreBatteryOptimizations = "android.permission.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
            public const string SendSms = "android.permission.SEND_SMS";
            public const string SetAlarm = "android.permission.SET_ALARM";
            public const string SetWallpaper = "android.permission.SET_WALLPAPER";
            public const string SetWallpaperHints = "android.permission.SET_WALLPAPER_HINTS";
            public const string SystemAlertWindow = "android.permission.SYSTEM_ALERT_WINDOW";
            public const string TransmitIr = "android.permission.TRANSMIT_IR";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string UseSip = "android.permission.USE_SIP";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string WriteCalendar = "android.permission.WRITE_CALENDAR";
            public const string WriteCallLog = "android.permission.WRITE_CALL_LOG";
            public const string WriteContacts = "android.permission.WRITE_CONTACTS";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string WriteSms = "android.permission.WRITE_SMS";
        }
    }
}

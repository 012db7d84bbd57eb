// Stand-in for Android.Telephony, Android.Telecom and Android.Provider.Settings (Mono.Android): the call state the
// device sets (AndroidRuntime.SetCallState) is broadcast as PHONE_STATE, a ringing call can be answered, and the
// settings answer the overlay permission from the device's answer table and give a stable Android id.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;

namespace Android.Telephony
{
    public enum CallState
    {
        Idle = 0,
        Ringing = 1,
        Offhook = 2,
    }

    /// <summary>The telephony of the device.</summary>
    public sealed class TelephonyManager : Java.Lang.Object
    {
        public const string ActionPhoneStateChanged = "android.intent.action.PHONE_STATE";
        public const string ExtraState = "state";
        public const string ExtraIncomingNumber = "incoming_number";

        internal TelephonyManager() { }

        public static string ExtraStateIdle => "IDLE";

        public static string ExtraStateRinging => "RINGING";

        public static string ExtraStateOffhook => "OFFHOOK";

        public CallState CallState { get; private set; }

        /// <summary>Hardware ids are not given to apps (Android 10).</summary>
        public string DeviceId => null;

        public string Imei => null;

        public string Meid => null;

        internal string Number { get; private set; }

        /// <summary>Sets the call state (host: the device) and broadcasts PHONE_STATE.</summary>
        internal void Set(CallState state, string number)
        {
            CallState = state;
            number ??= Number; // the call's number, also on the broadcast that it has ended (as Android sends it)
            Number = state == CallState.Idle ? null : number;
            var intent = new Intent(ActionPhoneStateChanged)
                .PutExtra(ExtraState, state switch { CallState.Ringing => ExtraStateRinging, CallState.Offhook => ExtraStateOffhook, _ => ExtraStateIdle });
            if (number != null) intent.PutExtra(ExtraIncomingNumber, number);
            Application.Context?.SendBroadcast(intent);
        }
    }
}

namespace Android.Telecom
{
    /// <summary>The telecom service of the device.</summary>
    public sealed class TelecomManager : Java.Lang.Object
    {
        internal TelecomManager() { }

        /// <summary>Answers the ringing call, if any.</summary>
        public void AcceptRingingCall()
        {
            var telephony = (Telephony.TelephonyManager)AndroidRuntime.GetSystemService(Context.TelephonyService);
            if (telephony.CallState == Telephony.CallState.Ringing) telephony.Set(Telephony.CallState.Offhook, null);
        }
    }
}

namespace Android.Provider
{
    /// <summary>System settings.</summary>
    public static class Settings
    {
        /// <summary>True when the app may draw over other apps (the device's answer table).</summary>
        public static bool CanDrawOverlays(Context context) => AndroidRuntime.IsGranted(Manifest.Permission.SystemAlertWindow);

        /// <summary>Secure system settings.</summary>
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The Android id: 16 hex digits, stable for the machine and the app.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId) return null;
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + AndroidRuntime.PackageName));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }
    }
}

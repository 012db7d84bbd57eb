// Stand-in for Android.App.PendingIntent and AlarmManager (Mono.Android): an intent to send later as the app (a
// broadcast, an activity start or a service start); two pending intents are the same when their kind, request code
// and intent (action, data, component) are. Alarms are timers that send their pending intent when due.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000,
    }

    /// <summary>A description of an intent and the action to perform with it, for use by others.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private enum Kind
        {
            Activity,
            Broadcast,
            Service,
        }

        private readonly Kind _kind;
        private readonly Context _context;
        private readonly int _requestCode;

        private PendingIntent(Kind kind, Context context, int requestCode, Intent intent)
        {
            _kind = kind;
            _context = context;
            _requestCode = requestCode;
            Intent = new Intent(intent);
        }

        internal Intent Intent { get; }

        /// <summary>
        /// Flags are ignored by all three factories in this stub. NoCreate still builds an intent,
        /// unlike Android, which returns null when no matching one exists, and UpdateCurrent and
        /// CancelCurrent change nothing.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Activity, context, requestCode, intent);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Broadcast, context, requestCode, intent);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Service, context, requestCode, intent);

        /// <summary>Performs the operation.</summary>
        public void Send()
        {
            var intent = new Intent(Intent);
            switch (_kind)
            {
                case Kind.Activity:
                    _context.ApplicationContext.StartActivity(intent.AddFlags(ActivityFlags.NewTask));
                    break;
                case Kind.Broadcast:
                    _context.SendBroadcast(intent);
                    break;
                default:
                    _context.StartService(intent);
                    break;
            }
        }

        public override bool Equals(object obj) =>
            obj is PendingIntent other && other._kind == _kind && other._requestCode == _requestCode && other.Intent.FilterEquals(Intent);

        public override int GetHashCode() => HashCode.Combine(_kind, _requestCode, Intent.FilterHashCode());
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3,
    }

    /// <summary>Schedules the app's pending intents at a time (on timers of the stand-in).</summary>
    public sealed class AlarmManager : Java.Lang.Object
    {
        private readonly Dictionary<PendingIntent, Timer> _alarms = new Dictionary<PendingIntent, Timer>();

        internal AlarmManager() { }

        /// <summary>
        /// Set fires at its exact due time here, like SetExact, unlike Android, which treats Set as
        /// inexact from API 19 and may defer it.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(type, triggerAtMillis, operation);

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(type, triggerAtMillis, operation);

        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(type, triggerAtMillis, operation);

        /// <summary>Cancels every alarm (the device restarts).</summary>
        internal void CancelAll()
        {
            lock (_alarms)
            {
                foreach (var timer in _alarms.Values) timer.Dispose();
                _alarms.Clear();
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                if (_alarms.Remove(operation, out var timer)) timer.Dispose();
            }
        }

        private void Schedule(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var now = type <= AlarmType.Rtc ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : Environment.TickCount64;
            // A due time beyond the Timer limit of uint.MaxValue - 1 milliseconds (about 49.7
            // days) is clamped, so such an alarm fires early here, where Android waits until the
            // trigger time.
            var due = Math.Clamp(triggerAtMillis - now, 0, uint.MaxValue - 1L);
            lock (_alarms)
            {
                if (_alarms.Remove(operation, out var old)) old.Dispose();
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    lock (_alarms)
                    {
                        if (!_alarms.TryGetValue(operation, out var current) || current != timer) return;
                        _alarms.Remove(operation);
                        timer.Dispose();
                    }

                    operation.Send();
                });
                _alarms[operation] = timer;
                timer.Change(due, Timeout.Infinite);
            }
        }
    }
}

/*
 * Builds a one-shot timer on the Android alarm service. Each instance registers itself as a
 * broadcast receiver for an action string made from a new GUID, and Change sets an RTC wakeup
 * alarm that broadcasts that action. When the broadcast arrives, OnReceive checks the stored due
 * time on a thread-pool task. If the alarm came early it reschedules; otherwise it invokes the
 * timeout callback. Change, OnReceive and Dispose lock on the alarm manager object, and once the
 * instance is disposed, Change returns early and OnReceive returns before the callback.
 */
using Android.App;
using Android.Content;
using Java.Lang;
using MiroNor.Common.Timing;
using System;
using System.Threading.Tasks;
using Build = Android.OS.Build;

namespace MiroNor.Common.Droid.Timing
{
    public sealed class AndroidTimer : BroadcastReceiver, ITimer
    {
        /// <summary>
        /// Kept in UTC; OnReceive compares it with UtcNow to detect alarms delivered before the
        /// requested time.
        /// </summary>
        private DateTime _dueTime = DateTime.UtcNow;
        private readonly Context _context;
        private readonly Action _onTimeout;
        private readonly AlarmManager _alarmManager;
        private readonly string _id;
        private bool _isDisposed;

        public AndroidTimer(Context context, Action onTimeout)
        {
            // The GUID doubles as the intent action, so each timer's receiver matches the
            // broadcasts its own alarms send.
            _id = Guid.NewGuid().ToString();
            _context = context;
            _onTimeout = onTimeout;
            _alarmManager = (AlarmManager) context.GetSystemService(Context.AlarmService) ?? throw new NullReferenceException("AlarmManager");
            _context.RegisterReceiver(this, new IntentFilter(_id));
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The check runs on the thread pool, and the callback is invoked after the lock is
            // released.
            Task.Run(() =>
            {
                lock (_alarmManager)
                {
                    if (_isDisposed)
                        return;

                    // An alarm can arrive early because InternalChange clamps the delay to
                    // int.MaxValue milliseconds, about 24.8 days. For example,
                    // Change(TimeSpan.FromDays(30)) fires after about 24.8 days and is rescheduled
                    // here for the remaining 5.2. Monitor locks are reentrant, so calling Change
                    // while holding the lock does not block.
                    if (DateTime.UtcNow < _dueTime)
                    {
                        Change(_dueTime);
                        return;
                    }
                }

                _onTimeout?.Invoke();
            });
        }

        public void Change(TimeSpan dueTimeout)
        {
            // Maximum or infinite timeouts store DateTime.MaxValue, so each alarm that fires
            // counts as early and is rescheduled rather than timing out.
            var dueTime = dueTimeout == TimeSpan.MaxValue || dueTimeout == System.Threading.Timeout.InfiniteTimeSpan 
                ? DateTime.MaxValue 
                : DateTime.UtcNow + dueTimeout;

            lock (_alarmManager)
            {
                if (_isDisposed)
                    return;

                _dueTime = dueTime;
                InternalChange(dueTimeout);
            }
        }

        public void Change(DateTime dueTime)
        {
            // Due times in the past or at the present collapse to now with a zero delay, so the
            // alarm is set to fire at once.
            dueTime = dueTime.ToUniversalTime();
            var now = DateTime.UtcNow;

            TimeSpan dueTimeout;
            if (dueTime <= now)
            {
                dueTime = now;
                dueTimeout = TimeSpan.Zero;
            }
            else
            {
                dueTimeout = dueTime - now;
            }

            lock (_alarmManager)
            {
                if (_isDisposed)
                    return;

                _dueTime = dueTime;
                InternalChange(dueTimeout);
            }
        }

        private void InternalChange(TimeSpan dueTimeout)
        {
            // Infinite (-1 ms) is mapped to MaxValue, so the clamp below gives int.MaxValue
            // instead of a negative offset.
            dueTimeout = dueTimeout == System.Threading.Timeout.InfiniteTimeSpan
               ? TimeSpan.MaxValue
               : dueTimeout;

            // Calendar.Instance starts at the current time; adding the clamped milliseconds gives
            // the absolute wall-clock time that RtcWakeup expects.
            var triggerAtMillis = Java.Util.Calendar.Instance;
            triggerAtMillis.Add(Java.Util.CalendarField.Millisecond, (int)System.Math.Min(dueTimeout.TotalMilliseconds, int.MaxValue));

            var triggerAtMillisLong = triggerAtMillis.TimeInMillis;
            var alarmIntent = new Intent(_id);
            alarmIntent.AddFlags(ActivityFlags.ReceiverForeground);

            // CancelCurrent together with the Cancel call drops an alarm still pending for this
            // timer, so a new Change replaces the previous schedule.
            var pendingIntent = PendingIntent.GetBroadcast(_context, 0, alarmIntent, PendingIntentFlags.CancelCurrent);
            _alarmManager.Cancel(pendingIntent);
            var alarmType = AlarmType.RtcWakeup;

            // API 23 and later use SetExactAndAllowWhileIdle so the alarm can fire in Doze, API 19
            // to 22 use SetExact because Set is inexact there, and older versions use Set.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                _alarmManager.SetExactAndAllowWhileIdle(alarmType, triggerAtMillisLong, pendingIntent);
                return;
            }
            if ((int)Build.VERSION.SdkInt >= 19)
            {
                _alarmManager.SetExact(alarmType, triggerAtMillisLong, pendingIntent);
                return;
            }
            _alarmManager.Set(alarmType, triggerAtMillisLong, pendingIntent);
        }

        public void Dispose()
        {
            lock (_alarmManager)
            {
                _isDisposed = true;
                try
                {
                    // UnregisterReceiver throws IllegalArgumentException for a receiver that is
                    // not registered, as on a second Dispose; that exception is swallowed.
                    _context.UnregisterReceiver(this);
                }
                catch (IllegalArgumentException) { }
            }
        }
    }
}

/*
 * One-shot timer over System.Threading.Timer that remembers its absolute UTC due time. If the
 * callback fires before that time, it re-arms itself for the remainder. Dispose marks the timer as
 * disposed by setting the due time to DateTime.MinValue. A lock on the inner timer orders Change,
 * the callback's check and Dispose against each other.
 */
using System;
using System.Threading;

namespace MiroNor.Common.Timing
{
    public sealed class SystemTimer : ITimer
    {
        private DateTime _dueTime = DateTime.UtcNow;
        /// <summary>
        /// Upper bound in milliseconds for a single arming. A longer timeout is clamped to it, and
        /// the early-fire check in the callback re-arms for the rest.
        /// </summary>
        private const double MaxMillis = 4294967294;

        private readonly Action _onTimeout;
        private readonly Timer _timer;

        public SystemTimer(Action onTimeout)
        {
            _onTimeout = onTimeout ?? throw new ArgumentNullException("onTimeout");
            _timer = new Timer(OnTimerCallback);
        }

        private bool IsDisposed
        {
            get { return _dueTime == DateTime.MinValue; }
        }

        public void Change(TimeSpan dueTimeout)
        {
            // MaxValue and the infinite span both map to DateTime.MaxValue, so adding them to the
            // current time cannot overflow.
            var dueTime = (dueTimeout == TimeSpan.MaxValue || dueTimeout == Timeout.InfiniteTimeSpan)
                              ? DateTime.MaxValue
                              : DateTime.UtcNow + dueTimeout;

            lock (_timer)
            {
                if (IsDisposed)
                    return;
                _dueTime = dueTime;
                InternalChange(dueTimeout);
            }
        }

        public void Change(DateTime dueTime)
        {
            dueTime = dueTime.ToUniversalTime();

            var now = DateTime.UtcNow;
            TimeSpan dueTimeout;
            if (dueTime <= now)
            {
                dueTime = now;
                dueTimeout = TimeSpan.Zero;
            }
            else
                dueTimeout = dueTime - now;

            lock (_timer)
            {
                if (IsDisposed)
                    return;
                _dueTime = dueTime;
                InternalChange(dueTimeout);
            }
        }

        private void InternalChange(TimeSpan dueTimeout)
        {
            // Negative spans become zero and so fire at once. The infinite span becomes -1, which
            // disables the timer.
            var dueTimeoutInMs = dueTimeout == Timeout.InfiniteTimeSpan
                ? -1
                : Math.Min(
                    Math.Max(0, dueTimeout.TotalMilliseconds), MaxMillis);
            _timer.Change((long)dueTimeoutInMs, -1);

        }

        private void OnTimerCallback(object timerState)
        {
            lock (_timer)
            {
                if (IsDisposed)
                    return;

                // The timer fired before the stored due time, for example after clamping, so it is
                // re-armed for the remainder. Change takes the same lock again on this thread.
                if (DateTime.UtcNow < _dueTime)
                {
                    Change(_dueTime);
                    return;
                }
            }

            // The action runs outside the lock, so it can call Change or Dispose on this timer.
            _onTimeout();
        }

        public void Dispose()
        {
            lock (_timer)
            {
                _dueTime = DateTime.MinValue;
                _timer.Dispose();
            }
        }
    }
}

/*
 * One-shot timer that calls a callback once a due time has passed, built on Task.Delay. Each
 * Change records the absolute UTC due time and starts a new delay under a new
 * CancellationTokenSource, cancelling the previous one so only the latest delay can reach the
 * callback. If that delay ends early, the callback re-arms for the rest, which lets due times
 * beyond Task.Delay's int range be reached in steps. Dispose stores DateTime.MinValue as the due
 * time, and after that Change and pending callbacks return without acting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Timing
{
    public sealed class SystemTimer : ITimer
    {
        private const double MaxMillis = 4294967294;

        private readonly Action _onTimeout;

        private CancellationTokenSource _cancellation;
        private DateTime _dueTime = DateTime.UtcNow;

        public SystemTimer(Action onTimeout)
        {
            _onTimeout = onTimeout ?? throw new ArgumentNullException(nameof(onTimeout));
        }

        private bool IsDisposed => _dueTime == DateTime.MinValue;

        public void Change(TimeSpan dueTimeout)
        {
            var dueTime = dueTimeout == TimeSpan.MaxValue || dueTimeout == Timeout.InfiniteTimeSpan
                ? DateTime.MaxValue
                : DateTime.UtcNow + dueTimeout;

            // The callback delegate doubles as the lock object shared by Change, the timer
            // callback and Dispose.
            lock (_onTimeout)
            {
                if (IsDisposed)
                    return;

                _dueTime = dueTime;

                InternalChange(dueTimeout);
            }
        }

        public void Change(DateTime dueTime)
        {
            // Local and Unspecified times are treated as local and converted to UTC before being
            // compared with UtcNow.
            dueTime = dueTime.ToUniversalTime();

            var now = DateTime.UtcNow;
            TimeSpan dueTimeout;

            // A due time in the past fires as soon as possible. For a time 5 seconds ago, the
            // recorded due time becomes now and the delay becomes zero.
            if (dueTime <= now)
            {
                dueTime = now;
                dueTimeout = TimeSpan.Zero;
            }
            else
            {
                dueTimeout = dueTime - now;
            }

            lock (_onTimeout)
            {
                if (IsDisposed)
                    return;

                _dueTime = dueTime;

                InternalChange(dueTimeout);
            }
        }

        private void InternalChange(TimeSpan dueTimeout)
        {
            // Example: a 30-day timeout is 2,592,000,000 ms. That is within MaxMillis but above
            // int.MaxValue (2,147,483,647), so the delay lasts about 24.8 days and the callback
            // then re-arms for the remaining time. Other negative timeouts become 0 ms. Infinite
            // becomes -1, which Task.Delay treats as waiting until cancelled.
            var dueMillis = dueTimeout == Timeout.InfiniteTimeSpan
                ? -1
                : Math.Min(Math.Max(0, dueTimeout.TotalMilliseconds), MaxMillis);

#pragma warning disable CA2000 // Dispose objects before losing scope
            var previousCancellation = _cancellation;
            _cancellation = new CancellationTokenSource();
#pragma warning restore CA2000 // Dispose objects before losing scope

            previousCancellation?.Cancel();
            previousCancellation?.Dispose();

            // OnlyOnRanToCompletion stops a cancelled delay, whether replaced by a later Change or
            // ended by Dispose, from reaching the callback.
            Task.Delay((int)Math.Min(dueMillis, int.MaxValue), _cancellation.Token).ContinueWith(OnTimerCallback, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        private void OnTimerCallback(object timerState)
        {
            lock (_onTimeout)
            {
                if (IsDisposed)
                    return;

                // An early wake re-arms for the recorded due time instead of firing. This happens
                // after the int cap, or when a finished delay races a Change that moved the due
                // time later. The lock is re-entrant, so Change can take it again here.
                if (DateTime.UtcNow < _dueTime)
                {
                    Change(_dueTime);
                    return;
                }
            }
            // Called outside the lock, so Change or Dispose on other threads is not blocked while
            // the handler runs. The timer stays idle after firing until Change is called.
            _onTimeout();
        }

        public void Dispose()
        {
            lock (_onTimeout)
            {
                _dueTime = DateTime.MinValue;

                var itsCancellation = _cancellation;
                _cancellation = null;

                itsCancellation?.Cancel();
                itsCancellation?.Dispose();
            }
        }
    }
}

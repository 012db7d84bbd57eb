using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

#pragma warning disable 1591

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// Extensions and utilities for <see cref="IClock"/>
    /// </summary>
    public static class Clock
    {
        /// <summary>
        /// The system clock
        /// </summary>
        [NotNull]
        public static readonly SystemClock Default = new();

        /// <summary>
        /// Create and start a timer. Equivalent to:
        /// 
        /// var timer = clock.CreateTimer(onTimeout);
        /// timer.Change(delay);
        /// </summary>
        /// <param name="clock"></param>
        /// <param name="onTimeout"></param>
        /// <param name="delay">
        /// The amount of time to delay before invoking the callback method specified when the <see cref="ITimer"/> was constructed.
        /// Specify zero (0) to invoke the callback method immediately.
        /// </param>
        /// <returns>New timer instance</returns>
        [NotNull]
        public static ITimer CreateTimer([NotNull] this IClock clock, [NotNull] Action onTimeout, TimeSpan delay)
        {
            // Validate before the timer exists, so a bad argument never leaves a timer that nobody
            // holds.
            if (clock == null)
            {
                throw new ArgumentNullException(nameof(clock));
            }

            if (onTimeout == null)
            {
                throw new ArgumentNullException(nameof(onTimeout));
            }

            ITimer timer = clock.CreateTimer(onTimeout);
            // The timer is created unarmed and only starts counting here, measured in the given
            // clock's time.
            timer.Change(delay);
            return timer;
        }

        /// <summary>
        /// Create and start a timer. Equivalent to:
        /// 
        /// var timer = clock.CreateTimer(onTimeout);
        /// timer.Change(dueTime);
        /// </summary>
        /// <param name="clock"></param>
        /// <param name="onTimeout"></param>
        /// <param name="dueTime">
        /// If dueTime is representing a date in the past local time, 
        /// it will assumes that dueTime is representing the time in UTC instead.
        /// </param>
        /// <returns>New timer instance</returns>
        [NotNull]
        public static ITimer CreateTimer([NotNull] this IClock clock, [NotNull] Action onTimeout, DateTime dueTime)
        {
            if (clock == null)
            {
                throw new ArgumentNullException(nameof(clock));
            }

            if (onTimeout == null)
            {
                throw new ArgumentNullException(nameof(onTimeout));
            }

            ITimer timer = clock.CreateTimer(onTimeout);
            timer.Change(dueTime);
            return timer;
        }

        /// <summary>
        /// Create a task that will complete after `timeout`.
        /// </summary>
        /// <param name="clock"></param>
        /// <param name="timeout">timeout</param>
        /// <param name="cancellation">Cancellation token to cancel the operation</param>
        /// <returns></returns>
        [NotNull]
        public static Task SleepAsync([NotNull] this IClock clock, TimeSpan timeout, CancellationToken cancellation = default)
        {
            if (clock == null)
            {
                throw new ArgumentNullException(nameof(clock));
            }

            // Any value below Infinite is rejected. Infinite itself is accepted and handled
            // further down.
            if (timeout < TimeSpanTimeout.Infinite)
            {
                throw new ArgumentOutOfRangeException(nameof(timeout), "timeout should either be non-negative or Infinite.");
            }

            // An already-cancelled token yields a cancelled task without creating a timer or a
            // registration.
            if (cancellation.IsCancellationRequested)
            {
                return TaskEx.Cancelled;
            }

            var tcs = new TaskCompletionSource<object>();

            // With an infinite timeout no timer is created, so the task completes only through
            // cancellation. If the token can never be cancelled, the task never completes.
            if (timeout != TimeSpanTimeout.Infinite)
            {
                // The timer and the cancellation race to complete the task. TrySet lets whichever
                // comes second be a no-op instead of throwing.
                ITimer timer = clock.CreateTimer(() => tcs.TrySetResult(null!));
                timer.Change(timeout);
                // The timer is disposed however the task ends, including by cancellation.
                _ = tcs.Task.ContinueWith(_ => timer.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            }

            if (cancellation.CanBeCanceled)
            {
                CancellationTokenRegistration reg = cancellation.Register(() => tcs.TrySetCanceled());
                // Drop the registration once the task is done, so the token stops holding this
                // callback.
                _ = tcs.Task.ContinueWith(_ => reg.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Create a cancellation token that will expire after `timeout`
        /// </summary>
        /// <param name="clock"></param>
        /// <param name="timeout">timeout</param>
        /// <returns></returns>
        public static CancellationToken CreateCancellationToken([NotNull] this IClock clock, TimeSpan timeout)
        {
            if (clock == null)
            {
                throw new ArgumentNullException(nameof(clock));
            }

            if (timeout < TimeSpanTimeout.Infinite)
            {
                throw new ArgumentOutOfRangeException(nameof(timeout), "timeout should either be non-negative or Infinite.");
            }


            // An infinite timeout maps to a token that is never cancelled, and no timer is
            // created.
            if (timeout == TimeSpanTimeout.Infinite)
            {
                return CancellationToken.None;
            }

            // A zero timeout gives an already-cancelled token, with no timer or source allocated.
            if (timeout == TimeSpan.Zero)
            {
                return new CancellationToken(true);
            }

            var cts = new CancellationTokenSource();
            CreateTimer(clock, () => cts.Cancel(), timeout);
            return cts.Token;
        }


        /// <summary>
        /// Computes the amount of time the owner of the clock would have waited
        /// as measured by the reference clock.
        /// </summary>
        /// <param name="clock">The clock.</param>
        /// <param name="duration">The amount of time the owner of the clock would have waited.</param>
        /// <param name="referenceClock">The reference clock.</param>
        /// <returns></returns>
        public static TimeSpan GetCorrectedTimespan(this IClock clock, TimeSpan duration, IClock? referenceClock = null)
        {
            // With a SpeedClock of factor 2, a duration of 10s is 5s against the system clock.
            // Against a SpeedClock of factor 4 it is 10 / 2 * 4 = 20s.
            if (clock is SpeedClock speedClock)
            {
                if (referenceClock == null || referenceClock is SystemClock)
                {
                    //if the given clock is faster (factor is greater than 1) the corrected time is `duration / factor`
                    return TimeSpanExtensions.Times(duration, 1d / speedClock.Factor);
                }

                if (referenceClock is SpeedClock speedReferenceClock)
                {
                    return TimeSpanExtensions.Times(TimeSpanExtensions.Times(duration, 1d / speedClock.Factor), speedReferenceClock.Factor);
                }
            }

            // Non-speed clocks, and reference clocks that are neither system nor speed clocks,
            // leave the duration unchanged.
            return duration;
        }
    }
}
#pragma warning restore 1591

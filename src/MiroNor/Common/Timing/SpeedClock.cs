/*
 * Wraps another clock so that time appears to pass at a multiple of the real rate. UtcNow measures
 * how much inner time has passed since construction, scales it by the factor and adds the result
 * to a starting instant. Timers are created on the inner clock and then wrapped. A timeout given
 * in scaled time is divided by the factor before the inner timer sees it, and an optional
 * threshold puts a lower bound on the shortened delay.
 */
using System;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// A clock that reports the time in a different speed (faster or slower) than the real time progresses.
    /// </summary>
    public sealed class SpeedClock : IClock
    {
        private readonly IClock _inner;
        /// <summary>
        /// Checked to be a number greater than zero. Above 1 the clock runs fast, and between 0 and
        /// 1 it runs slow.
        /// </summary>
        private readonly double _factor;
        /// <summary>
        /// Timeouts at or below this value reach the inner timer unscaled, and a scaled timeout is
        /// never shortened below it. The first constructor sets it to zero.
        /// </summary>
        private readonly TimeSpan _timerThreshold;
        /// <summary>
        /// The inner clock's UTC reading at construction; elapsed inner time is measured from here.
        /// </summary>
        private readonly DateTime _utcStart;
        /// <summary>
        /// The scaled instant, in UTC, that the clock reports at the moment of construction.
        /// </summary>
        private readonly DateTime _offSet;

        public SpeedClock(IClock innerClock, double factor)
        {
            if (Double.IsNaN(factor)) throw new ArgumentException("Factor shouldn't be NaN.", "factor");
            if (factor <= 0) throw new ArgumentOutOfRangeException("factor", factor, "Factor should be greater than zero.");

            _inner = innerClock ?? throw new ArgumentNullException("innerClock");
            _factor = factor;
            _utcStart = innerClock.UtcNow;
            _offSet = _utcStart;
            _timerThreshold = TimeSpan.Zero;
        }

        public SpeedClock(IClock innerClock, double factor, DateTime offset, TimeSpan timerThreshold)
        {
            if (Double.IsNaN(factor)) throw new ArgumentException("Factor shouldn't be NaN.", "factor");
            if (factor <= 0) throw new ArgumentOutOfRangeException("factor", factor, "Factor should be greater than zero.");

            _inner = innerClock ?? throw new ArgumentNullException("innerClock");
            _factor = factor;
            _timerThreshold = timerThreshold;
            _utcStart = innerClock.UtcNow;

            switch (offset.Kind)
            {
                case DateTimeKind.Unspecified:
                    // An unspecified kind is taken as UTC by rebuilding the same calendar fields,
                    // which drops any ticks below one millisecond.
                    _offSet = new DateTime(offset.Year, offset.Month, offset.Day, offset.Hour, offset.Minute, offset.Second, offset.Millisecond, DateTimeKind.Utc);
                    break;
                case DateTimeKind.Utc:
                    _offSet = offset;
                    break;
                case DateTimeKind.Local:
                    _offSet = offset.ToUniversalTime();
                    break;
            }

        }

        /// <summary>
        /// Gets the speed factor applied to the progress of time in this clock; compared to the inner clock.
        /// </summary>
        public double Factor
        {
            get { return _factor; }
        }

        public DateTime Now
        {
            get { return UtcNow.ToLocalTime(); }
        }

        public DateTime UtcNow
        {
            get
            {
                var diff = _inner.UtcNow - _utcStart;
                // Example: with factor 2 and the inner clock 10 seconds past start, the reported
                // time is the offset plus 20 seconds.
                return _offSet + diff.Times(_factor);
            }
        }

        public ITimer CreateTimer(Action onTimeout)
        {
            var innerTimer = _inner.CreateTimer(onTimeout);
            // When the inner clock yields no timer, null is passed through instead of being
            // wrapped.
            return innerTimer == null ? null : new SpeedTimer(this, innerTimer);
        }

        private sealed class SpeedTimer : ITimer
        {
            private readonly ITimer _inner;
            private readonly SpeedClock _clock;

            public SpeedTimer(SpeedClock clock, ITimer inner)
            {
                _inner = inner;
                _clock = clock;
            }

            public void Change(TimeSpan dueTimeout)
            {
                if (dueTimeout > _clock._timerThreshold)
                {
                    // Example: with factor 4 and a 100 ms threshold, a 1 s request becomes 250 ms.
                    // A 300 ms request becomes 75 ms, which the next check raises to 100 ms.
                    dueTimeout = dueTimeout.Times(1d / _clock._factor);
                    if (dueTimeout < _clock._timerThreshold)
                    {
                        dueTimeout = _clock._timerThreshold;
                    }
                }
                _inner.Change(dueTimeout);
            }

            public void Change(DateTime dueTime)
            {
                // Turns the due instant into a remaining span in this clock's scaled time; the
                // other overload then scales that span down for the inner timer.
                Change(dueTime.ToUniversalTime() - _clock.UtcNow);
            }

            public void Dispose()
            {
                _inner.Dispose();
            }
        }
    }
}

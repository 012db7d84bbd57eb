using System;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// A utility that helps to compute clocks' time drift for a clock referencing another.
    /// </summary>
    public sealed class ClockDrift : IClockDrift, IDisposable
    {
        private readonly IClock _clock;
        private readonly IClock _referenceClock;
        private readonly TimeSpan _refreshTimeSpan;

        private TimeSpan _drift;
        /// <summary>
        /// Gets the cached drift of the clock relative to the reference clock.
        /// </summary>
        public TimeSpan Drift
        {
            get
            {
                // On-demand mode has no timer, so every read recomputes the drift. Timer mode
                // returns the cached value.
                if (_refreshTimer == null)
                {
                    UpdateClockDrift();
                }

                return _drift;
            }
            private set
            {
                // Equal values return early, so DriftChanged fires only on an actual change.
                if (_drift == value)
                {
                    return;
                }

                _drift = value;
                // Raised on whichever call computed the drift: either a Drift read or the refresh
                // timer callback.
                DriftChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when the calculated drift has changed.
        /// </summary>
        public event EventHandler? DriftChanged;

        private readonly ITimer? _refreshTimer;
        /// <summary>
        /// Initializes an instance of the ClockDrift. Drift between clock and referenceClock is measured on demand.
        /// </summary>
        /// <param name="clock">The clock.</param>
        /// <param name="referenceClock">The reference clock.</param>
        public ClockDrift(IClock clock, IClock referenceClock)
        {
            _clock = clock;
            _referenceClock = referenceClock;
            // The refresh span is unused here because no timer exists.
            _refreshTimeSpan = TimeSpan.Zero;
        }

        /// <summary>
        /// Initializes an instance of the ClockDrift.
        /// </summary>
        /// <param name="clock">The clock.</param>
        /// <param name="referenceClock">The reference clock.</param>
        /// <param name="refreshTimeSpan">
        /// The interval between calculations.
        /// </param>
        public ClockDrift(IClock clock, IClock referenceClock, TimeSpan refreshTimeSpan)
        {
            _clock = clock;
            _referenceClock = referenceClock;
            _refreshTimeSpan = refreshTimeSpan;

            // The refresh interval is measured in _clock's time, not the reference clock's.
            _refreshTimer = Timing.Clock.CreateTimer(_clock, UpdateClockDrift, refreshTimeSpan);
            // Subscribers cannot exist yet, so this first assignment notifies no one.
            Drift = _clock.UtcNow - _referenceClock.UtcNow;
        }

        /// <summary>
        /// Compute the clock drift
        /// </summary>
        private void UpdateClockDrift()
        {
            // The drift is positive when _clock is ahead. A clock reading 5s later than the
            // reference gives +5s.
            Drift = _clock.UtcNow - _referenceClock.UtcNow;

            if (_refreshTimer != null)
            {
                // Re-arm after each refresh so updates keep coming every _refreshTimeSpan.
                _refreshTimer.Change(_refreshTimeSpan);
            }
        }

        /// <summary>
        /// Disposes all resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            // On-demand instances have no timer and nothing to release.
            _refreshTimer?.Dispose();
        }
    }
}

using System;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// A clock allowing a different time zone than the one used by the underlying system.
    /// </summary>
    public sealed class TimeZoneClock : IClock
    {
        private readonly TimeZoneInfo _timeZone;
        private readonly IClock _sourceClock;

        /// <param name="timeZone">The other time zone to use</param>
        /// <param name="sourceClock">The inner clock (defaults to Clock.Default)</param>
        public TimeZoneClock(TimeZoneInfo timeZone, IClock sourceClock = null)
        {
            _timeZone = timeZone;
            // A null sourceClock falls back to Clock.Default.
            _sourceClock = sourceClock ?? Clock.Default;
        }

        public DateTime Now
        {
            get
            {
                var baseTime = _sourceClock.UtcNow;
                // The offset is looked up for the UTC instant, so daylight-saving changes in
                // _timeZone apply.
                var convTime = _timeZone.GetUtcOffset(UtcNow);
                // With a +2 h offset, 10:00 UTC gives 12:00. The result is marked Local, but its
                // ticks are in _timeZone, not the system zone.
                return new DateTime(baseTime.Ticks + convTime.Ticks, DateTimeKind.Local);
            }
        }

        public DateTime UtcNow
        {
            get { return _sourceClock.UtcNow; }
        }

        public ITimer CreateTimer(Action onTimeout)
        {
            var sourceTimer = _sourceClock.CreateTimer(onTimeout);
            return new TimeZoneTimer(this, sourceTimer);
        }

        private sealed class TimeZoneTimer : ITimer
        {
            private readonly TimeZoneClock _clock;
            private readonly ITimer _sourceTimer;

            public TimeZoneTimer(TimeZoneClock clock, ITimer sourceTimer)
            {
                _clock = clock;
                _sourceTimer = sourceTimer;
            }

            public void Dispose()
            {
                _sourceTimer.Dispose();
            }

            public void Change(TimeSpan dueTimeout)
            {
                // Relative timeouts do not depend on a zone, so they pass through unchanged.
                _sourceTimer.Change(dueTimeout);
            }

            public void Change(DateTime dueTime)
            {
                // We don't want to convert to timespan, because it might cause overflow, if close to MaxValue
                switch (dueTime.Kind)
                {
                    // Unspecified and Local due times are treated as wall-clock times in _timeZone
                    // and shifted back to UTC: with +2 h, 12:00 becomes 10:00 UTC. Utc values pass
                    // through unchanged.
                    case DateTimeKind.Unspecified:
                    case DateTimeKind.Local:
                        var convTime = _clock._timeZone.GetUtcOffset(dueTime);
                        dueTime = new DateTime(dueTime.Ticks - convTime.Ticks, DateTimeKind.Utc);
                        break;
                }
                _sourceTimer.Change(dueTime);
            }
        }
    }
}

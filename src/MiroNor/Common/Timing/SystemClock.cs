using System;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// A "fallback stub" clock, not intended to be used by itself.
    /// </summary>
    public sealed class SystemClock : IClock
    {
        /// <summary>
        /// Gets the current local time according to the current system time.
        /// </summary>
        public DateTime Now
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// Gets the current UTC time according to the current system time.
        /// </summary>
        public DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }

        /// <summary>
        /// Each call creates a new SystemTimer over its own System.Threading.Timer, which the
        /// caller must dispose. A null onTimeout throws ArgumentNullException.
        /// </summary>
        public ITimer CreateTimer(Action onTimeout)
        {
            return new SystemTimer(onTimeout);
        }
    }
}

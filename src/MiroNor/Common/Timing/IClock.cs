using System;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// A source of the current time and of timers running on that time.
    /// </summary>
    public interface IClock
    {
        /// <summary>
        /// Gets the current local time.
        /// </summary>
        DateTime Now { get; }

        /// <summary>
        /// Gets the current UTC time.
        /// </summary>
        DateTime UtcNow { get; }

        /// <summary>
        /// Creates a timer that is not started; <see cref="ITimer.Change(TimeSpan)"/> starts it.
        /// </summary>
        /// <param name="onTimeout">Invoked each time the timer elapses.</param>
        ITimer CreateTimer(Action onTimeout);
    }
}

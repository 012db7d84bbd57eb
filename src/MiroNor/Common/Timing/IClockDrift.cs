using System;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// The time difference of a clock relative to a reference clock.
    /// </summary>
    public interface IClockDrift
    {
        /// <summary>
        /// Gets how far the clock is ahead of the reference clock (negative when behind).
        /// </summary>
        TimeSpan Drift { get; }

        /// <summary>
        /// Raised when <see cref="Drift"/> has changed.
        /// </summary>
        event EventHandler DriftChanged;
    }
}

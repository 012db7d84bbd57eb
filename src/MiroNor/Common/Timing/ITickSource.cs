using System;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// A counter that advances at a fixed frequency and wraps around at <see cref="uint.MaxValue"/>.
    /// </summary>
    public interface ITickSource
    {
        /// <summary>
        /// Gets the duration of one tick.
        /// </summary>
        TimeSpan TickDuration { get; }

        /// <summary>
        /// Gets the number of ticks per second.
        /// </summary>
        uint Frequency { get; }

        /// <summary>
        /// Gets the current tick count.
        /// </summary>
        uint Ticks { get; }

        /// <summary>
        /// Raised (now and then) when the tick count has advanced.
        /// </summary>
        event EventHandler TicksChanged;
    }
}

using System;

namespace MiroNor.Common.Timing
{
    /// <summary>
    /// A one-shot timer created by an <see cref="IClock"/>. It can be (re)started any number of times; disposing it stops it for good.
    /// </summary>
    public interface ITimer : IDisposable
    {
        /// <summary>
        /// (Re)starts the timer to elapse after the given time; <see cref="System.Threading.Timeout.InfiniteTimeSpan"/> stops it.
        /// </summary>
        void Change(TimeSpan dueTimeout);

        /// <summary>
        /// (Re)starts the timer to elapse at the given time; a time in the past makes it elapse at once.
        /// </summary>
        void Change(DateTime dueTime);
    }
}

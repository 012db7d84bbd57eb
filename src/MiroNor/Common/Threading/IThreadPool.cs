namespace MiroNor.Common.Threading
{
    using System;

    /// <summary>
    /// Runs actions on other threads.
    /// </summary>
    public interface IThreadPool
    {
        /// <summary>
        /// Queues the action to run as soon as the pool can.
        /// </summary>
        void Enqueue(Action action);

        /// <summary>
        /// Starts the action at once if the pool can; returns false (and does not run it) otherwise.
        /// </summary>
        bool TryDoNow(Action action);
    }
}

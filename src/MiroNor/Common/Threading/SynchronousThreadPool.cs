/*
 * Runs every action on the calling thread before returning, so TryDoNow always succeeds; the
 * single instance's name warns that an action waiting on other queued work can deadlock.
 */
namespace MiroNor.Common.Threading
{
    using System;

    public class SynchronousThreadPool : IThreadPool
    {
        public static readonly SynchronousThreadPool YesIUnderstandThisCanCauseDeadlocks = new SynchronousThreadPool();

        private SynchronousThreadPool()
        {
        }

        public void Enqueue(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            action();
        }

        public bool TryDoNow(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            action();

            return true;
        }
    }
}

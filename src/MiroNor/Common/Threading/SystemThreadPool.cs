/*
 * Forwards actions to the process-wide .NET thread pool through a single shared instance.
 */
namespace MiroNor.Common.Threading
{
    using System;
    using System.Threading;

    public sealed class SystemThreadPool : IThreadPool
    {
        public static readonly SystemThreadPool Instance = new SystemThreadPool();

        private SystemThreadPool()
        {
        }

        public static int AvailableWorkerThreads
        {
            get
            {
                // Only the worker-thread count is returned; the I/O completion thread count is
                // discarded.
                ThreadPool.GetAvailableThreads(out var result, out _);
                return result;
            }
        }

        public void Enqueue(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            ThreadPool.QueueUserWorkItem(_ => action());
        }

        public bool TryDoNow(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            // Declines when no worker is free, so wrappers such as PriorityThreadPool queue the
            // work themselves. The count can change before the item is queued, so success here
            // does not mean the action starts immediately.
            if (AvailableWorkerThreads == 0) return false;

            ThreadPool.QueueUserWorkItem(_ => action());
            return true;
        }
    }
}

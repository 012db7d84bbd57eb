/*
 * Adapts an IThreadPool into a TPL TaskScheduler. QueueTask records the task in a dictionary and
 * enqueues a callback that runs the task only if it can still remove it from the dictionary. A
 * task taken back through TryDequeue or inline execution is therefore never run twice. A
 * thread-static flag marks threads that are running a queued task, and inlining is allowed only on
 * those threads.
 */
namespace MiroNor.Common.Threading
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public sealed class TaskScheduler : System.Threading.Tasks.TaskScheduler
    {
        /// <summary>
        /// Static, so the flag is shared by every scheduler of this class that runs on the same
        /// thread.
        /// </summary>
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;

        private readonly IThreadPool _threadPool;

        private readonly ConcurrentDictionary<Task, Task> _tasks = new ConcurrentDictionary<Task, Task>();

        private TaskScheduler(IThreadPool threadPool)
        {
            _threadPool = threadPool;
        }

        public static System.Threading.Tasks.TaskScheduler New(IThreadPool threadPool)
        {
            if (threadPool == null) throw new ArgumentNullException(nameof(threadPool));

            // The system pool maps to TaskScheduler.Default, which already schedules work on the
            // .NET thread pool.
            return threadPool is SystemThreadPool
                       ? Default
                       : (System.Threading.Tasks.TaskScheduler)new TaskScheduler(threadPool);
        }

        public override int MaximumConcurrencyLevel
        {
            get
            {
                // Reporting the quota keeps TPL consumers from asking for more parallelism than
                // the quota allows; other pools report the base value.
                if (_threadPool is QuotaThreadPool quotaThreadPool)
                {
                    return quotaThreadPool.Quota;
                }

                return base.MaximumConcurrencyLevel;
            }
        }

        protected override void QueueTask(Task task)
        {
            // The task is stored before it is enqueued, so the callback finds it even when the
            // pool runs it inside Enqueue, as SynchronousThreadPool does.
            _tasks[task] = task;

            _threadPool.Enqueue(
                () =>
                {
                    // Reset in finally because pool threads are reused for unrelated work
                    // afterwards.
                    _currentThreadIsProcessingItems = true;

                    try
                    {
                        if (_tasks.TryRemove(task, out _))
                            TryExecuteTask(task);
                    }
                    finally
                    {
                        // Now we don't need to keep track
                        _currentThreadIsProcessingItems = false;
                    }
                });
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!_currentThreadIsProcessingItems) return false;

            // A task that was already queued must be removed first; if its pool callback has
            // already taken it, it is not inlined.
            if (taskWasPreviouslyQueued)
                if (!TryDequeue(task))
                    return false;

            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            return _tasks.TryRemove(task, out _);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            // Returns the tasks still waiting to run.
            return _tasks.Keys;
        }
    }
}

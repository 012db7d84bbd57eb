using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Threading
{
    /// <summary>
    /// A task pool limiting the number of concurrent tasks.
    /// </summary>
    public sealed class QuotaTaskPool : ITaskPool, IDisposable
    {
        /// <summary>
        /// Contexts waiting for a slot, started in FIFO order.
        /// </summary>
        private readonly ConcurrentQueue<IRunnerContext> _tasks = new ConcurrentQueue<IRunnerContext>();
        private readonly ITimer _timer;

        /// <summary>
        /// Running tasks plus slots reserved by TryStartNext. It can briefly exceed Quota between
        /// an increment and its undo.
        /// </summary>
        private int _active;

        public QuotaTaskPool(int quota, [CanBeNull] IClock clock = null)
        {
            clock = clock ?? Clock.Default;

            // Armed only when a start found no free slot. It fires once per Change.
            _timer = clock.CreateTimer(() =>
            {
                // Try full if we have empty slots
                if (_active < Quota)
                    TryStartNext();
            });

            // Not checked. With a quota of zero or less, no task ever starts.
            Quota = quota;
        }

        /// <summary>
        /// Gets the max number of concurrently running tasks.
        /// </summary>
        public int Quota { get; }

        /// <summary>
        /// Gets the number of tasks currently waiting for an open slot.
        /// </summary>
        public int Backlog
        {
            get { return _tasks.Count; }
        }

        /// <summary>
        /// Gets the number of tasks currently running.
        /// </summary>
        public int Active
        {
            get { return _active; }
        }

        /// <summary>
        /// Queue up an async-invoking Func representing a task.
        /// </summary>
        /// <param name="taskFunc">A function that returns a started task when invoked.</param>
        /// <returns>A task that returns when the task invoked by taskFunc has returned.</returns>
        public async Task Queue(Func<Task> taskFunc)
        {
            var ctx = new RunnerContext(taskFunc);
            // Enqueued before claiming a slot so that whichever thread holds the slot can find
            // this context.
            _tasks.Enqueue(ctx);
            TryStartNext();
            await ctx.Task;
        }

        /// <summary>
        /// Queue up an async-invoking Func representing a task with a return value.
        /// </summary>
        /// <param name="taskFunc">A function that returns a started task when invoked.</param>
        /// <returns>A Task that returns the value returned by the task invoked by taskFunc.</returns>
        public async Task<TRet> Queue<TRet>(Func<Task<TRet>> taskFunc)
        {
            var ctx = new RunnerContext<TRet>(taskFunc);
            _tasks.Enqueue(ctx);
            TryStartNext();
            return await ctx.Task;
        }

        public async Task StartNew(Action action)
        {
            await Queue(() => Task.Factory.StartNew(action));
        }

        public async Task StartNew(Action action, CancellationToken cancellationToken)
        {
            await Queue(() => Task.Factory.StartNew(action, cancellationToken));
        }

        public async Task StartNew(Action action, TaskCreationOptions creationOptions)
        {
            await Queue(() => Task.Factory.StartNew(action, creationOptions));
        }

        private void TryStartNext()
        {
            do
            {
                // Reserve a slot first and give it back if that overshoots. With Quota 2 and 2
                // active, the increment gives 3, so it drops back to 2 and the timer retries in
                // 250 ms.
                if (Interlocked.Increment(ref _active) > Quota)
                {
                    Interlocked.Decrement(ref _active);
                    _timer.Change((250).Milliseconds()); // No free slot right now, so retry after a short while
                    return;
                }
            } while (TryDequeueAndStart());
        }

        private bool TryDequeueAndStart()
        {
            IRunnerContext runnerContext;
            if (_tasks.TryDequeue(out runnerContext))
            {
                // The slot stays held until the task ends. The continuation then passes it to the
                // next waiting context, or releases it below when none waits.
                runnerContext.Start().ContinueWith(tr =>
                {
                    TryDequeueAndStart();
                });
                return true;
            }
            // Nothing waiting: release the slot the caller reserved.
            Interlocked.Decrement(ref _active);
            return false;
        }

        public void Dispose()
        {
            _timer.Dispose();
            // And terminate any remaining tasks
            _tasks.ForEach(t => t.Dispose());
        }

        private class RunnerContext : IRunnerContext
        {
            private readonly Func<Task> _taskFunc;
            private readonly TaskCompletionSource<object> _taskCompletionSource = TcsEx<object>.Asynchronous;

            public Task Task { get { return _taskCompletionSource.Task; } }

            public RunnerContext(Func<Task> taskFunc)
            {
                _taskFunc = taskFunc;
            }

            public Task Start()
            {
                Task task;
                try
                {
                    // A throwing factory faults the caller's task. A completed task is still
                    // returned so the slot is passed on.
                    task = _taskFunc();
                }
                catch (Exception ex)
                {
                    _taskCompletionSource.TrySetException(ex);
                    return System.Threading.Tasks.Task.FromResult<object>(null);
                }
                return task.ContinueWith(tr =>
                {
                    // The Try calls keep only the first outcome, so TrySetResult below takes
                    // effect only when the task ran to completion.
                    if (tr.IsCanceled)
                        _taskCompletionSource.TrySetCanceled();
                    if (tr.IsFaulted)
                        _taskCompletionSource.TrySetException(tr.Exception.InnerExceptions);

                    _taskCompletionSource.TrySetResult(null);
                });
            }

            public void Dispose()
            {
                // Has no effect once the caller's task already has an outcome.
                _taskCompletionSource.TrySetCanceled();
            }
        }

        private class RunnerContext<T> : IRunnerContext
        {
            private readonly Func<Task<T>> _taskFunc;
            private readonly TaskCompletionSource<T> _taskCompletionSource = TcsEx<T>.Asynchronous;

            public Task<T> Task { get { return _taskCompletionSource.Task; } }

            public RunnerContext(Func<Task<T>> taskFunc)
            {
                _taskFunc = taskFunc;
            }

            public Task Start()
            {
                Task<T> task;
                try
                {
                    task = _taskFunc();
                }
                catch (Exception ex)
                {
                    _taskCompletionSource.TrySetException(ex);
                    return System.Threading.Tasks.Task.FromResult<object>(null);
                }
                return task.ContinueWith(tr =>
                {
                    if (tr.IsCanceled)
                        _taskCompletionSource.TrySetCanceled();
                    else if (tr.IsFaulted)
                        _taskCompletionSource.TrySetException(tr.Exception.InnerExceptions);
                    else
                        _taskCompletionSource.TrySetResult(tr.Result);
                });
            }

            public void Dispose()
            {
                _taskCompletionSource.TrySetCanceled();
            }
        }

        private interface IRunnerContext : IDisposable
        {
            Task Start();
        }
    }
}

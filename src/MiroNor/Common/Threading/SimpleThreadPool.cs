/*
 * Runs each action on a dedicated background thread and reuses idle threads. Enqueue takes an idle
 * worker from a shared queue, or creates a new one, and hands it the action; after each action the
 * worker puts itself back in that queue. Workers share the pool's queue and disposal flag. Dispose
 * sets the flag and stops the idle workers; a busy worker leaves its loop after finishing its
 * current action.
 */
namespace MiroNor.Common.Threading
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    public sealed class SimpleThreadPool : IThreadPool, IDisposable
    {
        private readonly ConcurrentQueue<Thread> _threads = new ConcurrentQueue<Thread>();

        private readonly Flag _isDisposed = new Flag();

        public void Enqueue(Action action)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(SimpleThreadPool));
            }

            if (action == null) throw new ArgumentNullException(nameof(action));

            if (!_threads.TryDequeue(out var thread))
            {
                // There is no cap on the number of threads, so a new worker is created whenever
                // none is idle.
                thread = new Thread(this);
            }

            thread.Do(action);
        }

        public bool TryDoNow(Action action)
        {
            Enqueue(action);
            // Always reports success, because Enqueue never declines; it still throws on a null
            // action or after disposal.
            return true;
        }

        public void Dispose()
        {
            _isDisposed.Set();

            while (_threads.TryDequeue(out var thread))
            {
                thread.Stop();
            }

            GC.SuppressFinalize(this);
        }

        ~SimpleThreadPool()
        {
            // Releases idle workers, which are otherwise blocked on their events, when the pool is
            // never disposed.
            Dispose();
        }

        /// <summary>
        /// Shadows System.Threading.Thread within the pool, which is why the system type is written
        /// out in full below.
        /// </summary>
        private sealed class Thread
        {
            private readonly ConcurrentQueue<Thread> _threads;

            private readonly Flag _isDisposed;

            private readonly AutoResetEvent _hasAction = new AutoResetEvent(false);

            /// <summary>
            /// A null value read after waking means the worker has been told to stop.
            /// </summary>
            private volatile Action _action;

            public Thread(SimpleThreadPool pool)
            {
                _threads = pool._threads;
                _isDisposed = pool._isDisposed;

                new System.Threading.Thread(ThreadLoop) { IsBackground = true }.Start();
            }

            private void ThreadLoop()
            {
                while (!_isDisposed)
                {
                    // Each Set from Do or Stop wakes exactly one wait.
                    _hasAction.WaitOne();

                    var action = _action;

                    if (action == null)
                    {
                        // This thread is stopped
                        return;
                    }

                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                        // A failing action must not end the worker thread
                    }

                    // The worker rejoins the idle queue only after its action returns, so it is
                    // never handed two actions at once.
                    _threads.Enqueue(this);
                }
            }

            public void Stop()
            {
                _action = null;
                _hasAction.Set();
            }

            public void Do(Action action)
            {
                _action = action;
                _hasAction.Set();
            }
        }
    }
}

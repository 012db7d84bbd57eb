/*
 * A producer/consumer queue. Add enqueues an item and raises OnAdded, and consumers take items by
 * blocking (Take, or TryTake with a timeout) or through a task (TakeAsync). _count tracks the
 * queued items: the first Add sets _hasItem, and the count returning to zero resets it, so waiting
 * consumers block on the event. After CompleteAdding, once the queue is empty, the pipeline is
 * complete, the event is disposed, and the OnAdded handlers are raised one last time and then
 * cleared.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;

namespace MiroNor.Common
{
    public sealed class Pipeline<T>
    {
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private readonly ManualResetEvent _hasItem = new ManualResetEvent(false);
        private volatile bool _isAddingCompleted;
        /// <summary>
        /// Counts items added but not yet dequeued. It is incremented before the enqueue, so it can
        /// briefly run ahead of the queue.
        /// </summary>
        private int _count;

        /// <summary>
        /// Raised after each Add and once more when the pipeline becomes complete, so subscribers
        /// can see the end.
        /// </summary>
        public event Action OnAdded;

        public void Add(T item)
        {
            if (IsAddingCompleted)
                throw new InvalidOperationException("Cannot add to queue that is already complete.");

            // Only the 0 to 1 change sets the event. For example, with two items queued a third
            // Add takes _count to 3 and skips the lock.
            var hadNothing = Interlocked.Increment(ref _count) == 1;
            _queue.Enqueue(item);

            if (hadNothing)
            {
                lock (_hasItem)
                {
                    // test for _count > 0 guards agains _hasItem.Event call after CompleteAdding
                    if (_count > 0) _hasItem.Set();
                }
            }

            OnAdded.Raise();
        }

        public void CompleteAdding()
        {
            // If items remain, the consumer that takes the last one does the disposal in
            // TryDequeue instead.
            _isAddingCompleted = true;

            if (IsComplete)
            {
                OnAdded.Raise();
                try { _hasItem.Set(); } catch (ObjectDisposedException) { } // wake consumers waiting in TryTake; they then end on the disposed event (none if an earlier completion disposed it)
                _hasItem.Dispose();
                OnAdded = null;
            }
        }

        public bool IsAddingCompleted { get { return _isAddingCompleted; } }

        public int Count { get { return _queue.Count; } }

        public bool Take(out T item)
        {
            return TryTake(out item, TimeSpanTimeout.Infinite);
        }

        public Task<T> TakeAsync(CancellationToken cancellation = default(CancellationToken))
        {
            var ret = TcsEx<T>.Asynchronous;
            // Cancellation and Callback both complete ret under its lock, and Callback checks
            // IsCompleted there first, so an item is dequeued only while the task is still open.
            var ctReg = cancellation.Register(() => { lock (ret) ret.TrySetCanceled(); });
            // However the task ends, Callback is unsubscribed and the cancellation registration
            // released, with any errors swallowed.
            ret.Task.ContinueWith(tr =>
            {
                try
                {
                    OnAdded -= Callback;
                    ctReg.Dispose();
                }
                catch
                {
                }
            });

            OnAdded += Callback;
            Callback();

            return ret.Task;

            void Callback()
            {
                try
                {
                    if (IsComplete)
                    {
                        lock (ret) ret.TrySetCanceled();
                        return;
                    }

                    lock (ret)
                    {
                        if (ret.Task.IsCompleted) return;
                        if (TryDequeue(out T item)) ret.TrySetResult(item);
                    }

                    // Retry while the event still signals items. Each pass checks ret first, so a
                    // finished task takes nothing.
                    while (_hasItem.WaitOne(0))
                    {
                        lock (ret)
                        {
                            if (ret.Task.IsCompleted) return;
                            if (TryDequeue(out T item)) ret.TrySetResult(item);
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    ret.TrySetCanceled();
                }
            }
        }

        public bool TryTake(out T item, TimeSpan timeout)
        {
            var started = DateTime.UtcNow;
            try
            {
                // If the pipe is complete, there will be no new items.
                if (IsComplete)
                {
                    item = default(T);
                    return false;
                }
                if (TryDequeue(out T takeAttempt))
                {
                    item = takeAttempt;
                    return true;
                }

                // An infinite timeout is passed through unchanged. Once completion has disposed
                // the event, WaitOne throws ObjectDisposedException and the method returns false.
                while (_hasItem.WaitOne(timeout))
                {
                    if (TryDequeue(out T waitAttempt))
                    {
                        item = waitAttempt;
                        return true;
                    }

                    if (timeout != TimeSpanTimeout.Infinite)
                    {
                        var now = DateTime.UtcNow;
                        // Example: with a 500 ms timeout and 200 ms spent before a failed dequeue,
                        // the next wait gets 300 ms.
                        timeout -= now - started;
                        started = now;
                        if (timeout.Ticks <= 0)
                            break;
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // CompleteAdding caused Dispose
            }

            item = default(T);
            return false;
        }

        public bool TryTake(out T item)
        {
            return TryTake(out item, TimeSpan.Zero);
        }

        private bool TryDequeue(out T item)
        {
            if (!_queue.TryDequeue(out item))
                return false;

            // Reset only when this dequeue brought the count to zero and more items may still
            // come; the lock pairs with Add's Set.
            if (Interlocked.Decrement(ref _count) == 0 && !IsComplete)
            {
                lock (_hasItem)
                {
                    // Test that _count == 0 guards against Reset after CompleteAdding and another TryTake
                    if (_count == 0) _hasItem.Reset();
                }
            }

            // Taking the last item after CompleteAdding finishes the pipeline. The event is
            // disposed, and the saved handlers are raised once more on the thread pool, away from
            // this caller's thread.
            if (IsComplete)
            {
                var handlers = OnAdded;
                _hasItem.Dispose();
                OnAdded = null;
                if (handlers != null) Task.Run(() => handlers.Raise());
            }

            return true;
        }

        public bool IsComplete { get { return IsAddingCompleted && _queue.IsEmpty; } }

        public void Dispose()
        {
            // Completes first, then disposes the event, clears the handlers and drains whatever
            // items remain.
            CompleteAdding();

            _hasItem.Dispose();
            OnAdded = null;

            while (_queue.TryDequeue(out T item)) { }
        }
    }
}

using System;
using System.Collections.Generic;
using MiroNor.Common.Threading;

namespace MiroNor.Common.Test
{
    /// <summary>
    /// A "manually" scheduled thread-pool, useful for testing when multi-threading should be tested in a controlled context.
    /// </summary>
    public sealed class TestThreadPool : IThreadPool
    {
        /// <summary>Returns the number of items scheduled that have not yet been removed for execution.</summary>
        public int Count
        {
            get { lock (_queue) { return _queue.Count; } }
        }

        /// <summary>
        /// Enqueue, TryProcessOne, ProcessCurrent and Dispose all lock on this object.
        /// </summary>
        private readonly object _lock = new object();
        private Queue<Action> _queue = new Queue<Action>();
        
        /// <summary>Triggers whenever <see cref="IThreadPool.TryDoNow"/> is called.</summary>
		public readonly MethodCalled TryDoNowCalled = new MethodCalled();

        /// <summary>The method to call when <see cref="IThreadPool.TryDoNow"/> is called.</summary>
        public volatile Func<Action, bool> TryDoNow = _ => false;

        /// <summary>
        /// Records the call, then defers to the replaceable field. The default handler returns
        /// false.
        /// </summary>
        bool IThreadPool.TryDoNow(Action action)
        {
            TryDoNowCalled.Set();
            return TryDoNow(action);
        }

        public void Enqueue(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
            }
        }

        /// <summary>
        /// Tries to process one awaiting item from the queue.
        /// </summary>
        /// <returns><c>True</c> if any item was found, <c>false</c> if the queue was empty.</returns>
        public bool TryProcessOne()
        {
            Action action;
            lock (_lock)
            {
                if (_queue.Count == 0)
                {
                    return false;
                }
                action = _queue.Dequeue();
            }
            // Runs outside the lock, so other threads can enqueue meanwhile. The item is already
            // removed even if the action throws.
            action();
            return true;
        }

        /// <summary>
        /// Processes all currently queued items.
        /// </summary>
        /// <returns>The number of items processed, may be 0.</returns>
        public int ProcessCurrent()
        {
            Queue<Action> queue;

            lock (_lock)
            {
                // The queue is swapped instead of drained. Items enqueued by the actions during
                // this pass go into the new queue and wait for the next pass.
                queue = _queue;
                _queue = new Queue<Action>();
            }

            foreach (var action in queue)
            {
                // If an action throws, the pass ends; the later items in the swapped queue do not
                // run and are no longer queued.
                action();
            }

            return queue.Count;
        }

        /// <summary>
        /// Recursively processes all queued items until no items are awaiting processing.
        /// </summary>
        /// <returns>The total number of items processed, may be 0.</returns>
        public int ProcessAll()
        {
            var sum = 0;
            // Repeats until a pass finds nothing. An action that always enqueues another keeps
            // this loop running.
            while (true)
            {
                var count = ProcessCurrent();
                if (count == 0)
                {
                    return sum;
                }
                sum += count;
            }
        }

        /// <summary>Clears the queue.</summary>
        public void Dispose()
        {
            lock (_lock)
            {
                // Only pending items are dropped; the TryDoNow handler is kept.
                _queue.Clear();
            }
        }
	}
}

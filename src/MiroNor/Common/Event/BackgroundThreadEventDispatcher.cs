/*
 * Dispatches mailings on a consumer of a pipeline, calling SendGuarded on each one, in the order
 * they were added. A null item in the queue is a marker: when the consumer reaches it, it sets the
 * oldest queued wait handle. WaitCurrent queues a handle and a marker, so its return means
 * everything added before the marker has been sent. WaitAll repeats this until the queue is empty.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;

using MiroNor.Common.Collections;

using static System.Linq.Expressions.ExpressionType;

namespace MiroNor.Common.Event
{
    public sealed class BackgroundThreadEventDispatcher : IEventDispatcher
    {
        private readonly Pipeline<Mailing> _queue = new Pipeline<Mailing>();
        private readonly LockedQueue<ManualResetEvent> _waiterQueue = new LockedQueue<ManualResetEvent>();

        public BackgroundThreadEventDispatcher()
        {
            _queue.ConsumeSingleThreaded(SendGuarded);
        }

        private void SendGuarded(Mailing mailing)
        {
            if (mailing == null)
            {
                WakeUpWaiter();
                return;
            }

            mailing.SendGuarded();
        }

        private void WakeUpWaiter()
        {
            ManualResetEvent waiter;
            if (_waiterQueue.TryDequeue(out waiter))
            {
                waiter.Set();
            }
        }

        public void Dispatch(Mailing mailing)
        {
            // Null is refused here because a null item in the queue means a waiter marker.
            if (mailing == null)
                throw new ArgumentNullException("mailing");

            _queue.Add(mailing);
        }

        public void WaitCurrent()
        {
            WaitCurrent(TimeSpanTimeout.Infinite);
        }

        public bool WaitCurrent(TimeSpan timeout)
        {
            if (_queue.Count == 0)
                return true;

            // A zero or negative timeout does not queue a marker; it only reports that work is
            // pending.
            if (timeout <= TimeSpan.Zero)
                return false;

            var wait = new ManualResetEvent(false);
            _waiterQueue.Enqueue(wait);
            _queue.Add(null);

            // On timeout the handle and marker stay queued; the marker later sets the handle with
            // no one waiting on it.
            return wait.WaitOne(timeout);
        }

        public void WaitAll()
        {
            // Loops because mailings added while waiting leave the queue non-empty after one
            // marker.
            while (_queue.Count != 0)
                WaitCurrent();
        }

        public bool WaitAll(TimeSpan timeout)
        {
            if (timeout == TimeSpanTimeout.Infinite)
            {
                WaitAll();
                return true;
            }

            // Each round gets only what remains of the budget; e.g. a 2 s timeout where the first
            // round takes 1.5 s leaves 0.5 s for the next, and a negative remainder makes
            // WaitCurrent return false.
            var deadline = DateTime.UtcNow + timeout;

            while (_queue.Count != 0)
            {
                if (!WaitCurrent(deadline - DateTime.UtcNow))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Stops new additions, then takes every remaining item out of the queue without sending
        /// it.
        /// </summary>
        public void Dispose()
        {
            _queue.CompleteAdding();
            Mailing m;
            do { } while (_queue.TryTake(out m));
        }
    }
}

/*
 * Holds dispatched mailings in a queue until a test drives delivery. Delivery uses Send, so a
 * listener's exception propagates to the test. Work can be processed one mailing, one snapshot or
 * all rounds at a time. The queue is guarded by a lock, so dispatching from listeners during
 * processing is allowed.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.Common.Event
{
    public sealed class TestEventDispatcher : IEventDispatcher
    {
        private readonly object _lock = new object();
        private Queue<Mailing> _queue = new Queue<Mailing>();

        public void Dispatch(Mailing mailing)
        {
            lock (_lock)
                _queue.Enqueue(mailing);
        }

        /// <summary>
        /// Convenience overload with no error or completion callbacks.
        /// </summary>
        public void Dispatch(Event @event, params Action<Event>[] listeners)
        {
            Dispatch(new Mailing(@event, listeners, null, null));
        }

        public bool TryProcessOne()
        {
            Mailing mailing;

            lock (_lock)
            {
                if (_queue.Count == 0)
                    return false;

                mailing = _queue.Dequeue();
            }

            // Sent outside the lock so a listener can dispatch more mailings without deadlocking.
            mailing.Send();
            return true;
        }

        public int ProcessCurrent()
        {
            Queue<Mailing> queue;

            // Swaps in an empty queue under the lock, so mailings dispatched while this snapshot
            // runs wait for the next call.
            lock (_lock)
            {
                queue = _queue;
                _queue = new Queue<Mailing>();
            }

            foreach (var m in queue)
                m.Send();

            return queue.Count;
        }

        public int ProcessAll()
        {
            var all = 0;
            var current = 0;

            // Repeats snapshots until one is empty; e.g. two mailings that each dispatch one more
            // give rounds of 2, 2 and 0, returning 4.
            while ((current = ProcessCurrent()) != 0)
                all += current;

            return all;
        }

        public void Dispose()
        {
            // Discards queued mailings without sending them.
            lock (_lock)
                _queue.Clear();
        }
    }
}

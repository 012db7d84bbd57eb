/*
 * Caps how many actions run at once on an inner pool. _outstanding counts the slots in use;
 * TryAcquire reserves a slot by incrementing it and backs out if the count goes past Quota.
 * Waiting actions sit in a concurrent queue and are handed to the inner pool as slots free up.
 * Every dispatched action is wrapped so that it releases its slot and tries to start the next
 * waiting action when it finishes, even if it throws.
 */
namespace MiroNor.Common.Threading
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    using MiroNor.Common.Annotations;

    public sealed class QuotaThreadPool : IThreadPool
    {
        [NotNull]
        private readonly IThreadPool _inner;

        private int _quota;

        private int _outstanding;

        [NotNull]
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

        public QuotaThreadPool([NotNull] IThreadPool innerThreadPool, int quota)
        {
            _inner = innerThreadPool ?? throw new ArgumentNullException(nameof(innerThreadPool));
            _quota = quota;
        }

        public int Quota
        {
            get => Volatile.Read(ref _quota);
            set
            {
                // Raising the quota starts as many waiting actions as the new limit allows.
                // Lowering it does not stop running actions; new work simply waits until the count
                // falls below the new limit. With a quota of 0 or less, nothing starts.
                Volatile.Write(ref _quota, value);

                // Dispatch some items if possible.
                while (TryStartNext()) ;
            }
        }

        public int Outstanding => Volatile.Read(ref _outstanding);

        public void Enqueue([NotNull] Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            _queue.Enqueue(action);
            // If no slot is free, the action waits in the queue until a finishing action releases
            // its slot.
            TryStartNext();
        }

        public bool TryDoNow([NotNull] Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // TryDoNow does not look at the queue, so it can start ahead of actions that are
            // already waiting.
            if (!TryAcquire())
            {
                return false;
            }

            if (_inner.TryDoNow(Invoke(action)))
            {
                return true;
            }

            // The inner pool declined, so the reserved slot is returned and the queue is pumped,
            // because a waiting action may have been held back by this reservation.
            Release();
            TryStartNext();
            return false;
        }

        private bool TryAcquire()
        {
            // For example, with Quota 2 and 2 outstanding, the increment gives 3, which is over
            // the limit, so the count goes back to 2 and the call fails.
            if (Interlocked.Increment(ref _outstanding) <= Quota) return true;

            Interlocked.Decrement(ref _outstanding);
            return false;
        }

        private void Release()
        {
            Interlocked.Decrement(ref _outstanding);
        }

        [NotNull]
        private Action Invoke([NotNull] Action action)
        {
            return () =>
                   {
                       try
                       {
                           action();
                       }
                       finally
                       {
                           Release();
                           // Dispatch next item if possible
                           TryStartNext();
                       }
                   };
        }

        private bool TryStartNext()
        {
            // At most one action is dispatched per call; the loop repeats only when another thread
            // emptied the queue after the slot was taken. The Quota setter calls this repeatedly
            // to start several.
            while (!_queue.IsEmpty && TryAcquire())
            {
                if (_queue.TryDequeue(out var action))
                {
                    _inner.Enqueue(Invoke(action));
                    return true;
                }
                else
                {
                    // No items to dequeue, return acquired slot.
                    Release();
                }
            }

            return false;
        }
    }
}

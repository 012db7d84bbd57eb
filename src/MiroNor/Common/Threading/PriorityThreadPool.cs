/*
 * Orders waiting work by priority in front of another IThreadPool. Enqueue first offers the action
 * to the inner pool's TryDoNow. If the inner pool declines, the action goes into a locked priority
 * queue and a generic InvokeFromQueue callback is enqueued on the inner pool. There is one
 * callback per queued action, and each callback dequeues whatever the queue yields at the moment
 * it runs, so ordering is decided when work starts, not when it is submitted. With returns an
 * IThreadPool view that submits everything at one fixed priority.
 */
namespace MiroNor.Common.Threading
{
    using System;
    using System.Collections.Generic;

    using MiroNor.Common.Collections;
    using MiroNor.Common.Utils;

    public sealed class PriorityThreadPool<TPriority>
    {
        private readonly IThreadPool _inner;

        private readonly PriorityQueue<TPriority, Action> _actions;

        public PriorityThreadPool(IThreadPool innerThreadPool) : this(innerThreadPool, Comparer<TPriority>.Default)
        {
        }

        public PriorityThreadPool(IThreadPool innerThreadPool, IComparer<TPriority> comparer)
        {
            if (comparer == null) throw new ArgumentNullException(nameof(comparer));

            _inner = innerThreadPool ?? throw new ArgumentNullException(nameof(innerThreadPool));
            _actions = new PriorityQueue<TPriority, Action>(comparer.Reverse());
        }

        public void Enqueue(Action action, TPriority priority)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            // Work the inner pool can start at once skips the queue, so priority only matters
            // while the inner pool is busy.
            if (_inner.TryDoNow(action)) return;

            lock (_actions)
            {
                _actions.Enqueue(priority, action);
            }

            // The callback does not carry this action; it takes whichever queued action is next
            // when it runs.
            _inner.Enqueue(InvokeFromQueue);
        }

        private void InvokeFromQueue()
        {
            Action action;
            lock (_actions)
            {
                // The action runs outside the lock, so a long-running action does not block
                // callers of Enqueue.
                action = _actions.Dequeue();
            }

            action();
        }

        public bool TryDoNow(Action action)
        {
            return _inner.TryDoNow(action);
        }

        public IThreadPool With(TPriority priority)
        {
            return new Child(this, priority);
        }

        /// <summary>
        /// Child's TryDoNow goes straight to the inner pool, so only its Enqueue applies the
        /// priority.
        /// </summary>
        private sealed class Child : IThreadPool
        {
            private readonly PriorityThreadPool<TPriority> _parent;

            private readonly TPriority _priority;

            public Child(PriorityThreadPool<TPriority> parent, TPriority priority)
            {
                _parent = parent;
                _priority = priority;
            }

            public void Enqueue(Action action)
            {
                _parent.Enqueue(action, _priority);
            }

            public bool TryDoNow(Action action)
            {
                return _parent.TryDoNow(action);
            }
        }
    }
}

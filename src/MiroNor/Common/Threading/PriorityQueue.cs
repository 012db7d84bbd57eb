namespace MiroNor.Common.Threading
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A queue whose <see cref="Dequeue"/> returns the value with the lowest priority according to the comparer;
    /// values of equal priority come out in the order they were enqueued. Not thread safe.
    /// </summary>
    public sealed class PriorityQueue<TPriority, TValue>
    {
        /// <summary>
        /// One FIFO queue per distinct priority, in comparer order. Empty queues are removed, so
        /// the first key is always the lowest priority that has values.
        /// </summary>
        private readonly SortedDictionary<TPriority, Queue<TValue>> _queues;

        public PriorityQueue(IComparer<TPriority> comparer)
        {
            _queues = new SortedDictionary<TPriority, Queue<TValue>>(comparer ?? throw new ArgumentNullException(nameof(comparer)));
        }

        public int Count { get; private set; }

        public void Enqueue(TPriority priority, TValue value)
        {
            // Priorities the comparer treats as equal share one queue, which keeps their insertion
            // order.
            if (!_queues.TryGetValue(priority, out var queue))
            {
                queue = new Queue<TValue>();
                _queues.Add(priority, queue);
            }

            queue.Enqueue(value);
            Count++;
        }

        public TValue Dequeue()
        {
            if (Count == 0) throw new InvalidOperationException("The queue is empty.");

            using (var enumerator = _queues.GetEnumerator())
            {
                // Count above zero guarantees a first key, so the MoveNext result needs no check.
                enumerator.MoveNext();
                var first = enumerator.Current;
                var value = first.Value.Dequeue();
                // The enumerator is not moved again after this removal.
                if (first.Value.Count == 0)
                    _queues.Remove(first.Key);

                Count--;
                return value;
            }
        }
    }
}

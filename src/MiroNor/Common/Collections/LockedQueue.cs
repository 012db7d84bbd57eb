using System.Collections.Generic;

namespace MiroNor.Common.Collections
{
    /// <summary>
    /// A first-in first-out queue whose members take a lock, so that any thread may use it.
    /// </summary>
    public sealed class LockedQueue<T>
    {
        /// <summary>
        /// The queue is also the lock object.
        /// </summary>
        private readonly Queue<T> _queue = new Queue<T>();

        /// <summary>Number of items in the queue.</summary>
        public int Count
        {
            get { lock (_queue) return _queue.Count; }
        }

        /// <summary>Adds an item at the end of the queue.</summary>
        public void Enqueue(T item)
        {
            lock (_queue) _queue.Enqueue(item);
        }

        /// <summary>Takes the item at the front of the queue, if there is one.</summary>
        /// <returns>true if an item was taken; otherwise, false.</returns>
        public bool TryDequeue(out T item)
        {
            // The count check and the dequeue share one lock, so no other thread can empty the
            // queue between them. Dequeue on an empty queue would throw.
            lock (_queue)
            {
                if (_queue.Count == 0)
                {
                    item = default;
                    return false;
                }

                item = _queue.Dequeue();
                return true;
            }
        }

        /// <summary>Removes all items.</summary>
        public void Clear()
        {
            lock (_queue) _queue.Clear();
        }
    }
}

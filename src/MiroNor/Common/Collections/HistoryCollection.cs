using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Collections
{
    /// <summary>
    /// Wraps a concurrent queue with the prupose of having a history of newly added items. It's useful
    /// for logging previous instructions whilst limiting the final size of the list. Hence, it also
    /// behaves like a FIFO queue.
    /// </summary>
    /// <typeparam name="T">The type of history item that should be kept.</typeparam>
    public class HistoryCollection<T> : IEnumerable<T>
    {
        /// <summary>
        /// The oldest item sits at the head of the queue.
        /// </summary>
        private readonly ConcurrentQueue<T> _list = new ConcurrentQueue<T>();

        /// <summary>
        /// Create a strongly typed IEnumerable collection class which acts like a history log.
        /// </summary>
        /// <param name="maxSize">How many past items should be kept.</param>
        public HistoryCollection(int maxSize)
        {
            // The limit is not checked. With a limit of zero, every pushed item is removed again
            // at once.
            Limit = maxSize;
        }

        /// <summary>
        /// Returns the current history size limit.
        /// </summary>
        public int Limit { get; private set; }

        /// <summary>
        /// Adds a (new) item to the history log. If the log already holds the max budget amount of items, the older one is discarded.
        /// </summary>
        /// <param name="value">New item to add to the history log.</param>
        public void Push(T value)
        {
            _list.Enqueue(value);
            // Trims from the oldest end until the count is within the limit. Items removed this
            // way are disposed if IDisposable. For example, with a limit of 3, pushing a 4th item
            // disposes the 1st.
            while (_list.Count > Limit)
            {
                if (_list.TryDequeue(out var val) && val is IDisposable disp)
                    disp.Dispose();
            }
        }

        /// <summary>
        /// Retrieves the last added item to the history log.
        /// </summary>
        /// <returns>The last added item to the history log. In its absence, return default T.</returns>
        public T NewestOrDefault()
        {
            // LastOrDefault walks the whole queue to reach the newest item.
            return _list.Count == 0 ? default : _list.LastOrDefault();
        }

        public void Clear()
        {
            // Unlike a plain queue clear, each removed item is disposed if IDisposable.
            while (_list.TryDequeue(out var val))
            {
                if (val is IDisposable disp)
                    disp.Dispose();
            }
        }

        public int Count => _list.Count;

        /// <summary>
        /// Yields a snapshot from oldest to newest.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => _list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();
    }
}

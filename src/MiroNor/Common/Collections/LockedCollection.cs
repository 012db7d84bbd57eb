using System.Collections;
using System.Collections.Generic;

namespace MiroNor.Common.Collections
{
    /// <summary>
    /// A collection whose members take a lock, so that any thread may use it. Enumeration walks a copy
    /// taken when it starts, so the collection may change meanwhile.
    /// </summary>
    public sealed class LockedCollection<T> : ICollection<T>
    {
        /// <summary>
        /// The list is also the lock object. It is private, so no outside code can take the same
        /// lock.
        /// </summary>
        private readonly List<T> _items = new List<T>();

        /// <inheritdoc />
        public int Count
        {
            get { lock (_items) return _items.Count; }
        }

        /// <inheritdoc />
        public bool IsReadOnly => false;

        /// <inheritdoc />
        public void Add(T item)
        {
            lock (_items) _items.Add(item);
        }

        /// <inheritdoc />
        public void Clear()
        {
            lock (_items) _items.Clear();
        }

        /// <inheritdoc />
        public bool Contains(T item)
        {
            lock (_items) return _items.Contains(item);
        }

        /// <inheritdoc />
        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_items) _items.CopyTo(array, arrayIndex);
        }

        /// <inheritdoc />
        public bool Remove(T item)
        {
            lock (_items) return _items.Remove(item);
        }

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator()
        {
            T[] copy;
            // The copy is taken under the lock, and the enumeration runs without it. Writers are
            // not blocked while a caller enumerates, and changes do not break a running
            // enumeration.
            lock (_items) copy = _items.ToArray();
            return ((IEnumerable<T>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

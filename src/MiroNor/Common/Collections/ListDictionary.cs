/*
 * Stores key-value pairs in one list, in insertion order, and finds a key by walking that list
 * with the given equality comparer, so each lookup, add or remove takes time in proportion to the
 * count. Every keyed member goes through IndexOf, which rejects a null key and returns -1 for a
 * missing one. The callers turn -1 into an exception, a false result or an append. Replacing a
 * value keeps the entry's place, and removing one shifts later entries down, so the remaining
 * entries keep their relative order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Collections
{
    /// <summary>
    /// A dictionary kept as a list: it enumerates its entries in the order they were added and suits a few entries
    /// (lookups walk the list).
    /// </summary>
    public sealed class ListDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Keys here are unique under _comparer, because Add and the indexer check IndexOf before
        /// appending.
        /// </summary>
        private readonly List<KeyValuePair<TKey, TValue>> _items = new List<KeyValuePair<TKey, TValue>>();
        private readonly IEqualityComparer<TKey> _comparer;

        public ListDictionary()
            : this(EqualityComparer<TKey>.Default) { }

        public ListDictionary(IEqualityComparer<TKey> comparer)
        {
            _comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        }

        /// <summary>
        /// Returns the position of the first entry whose key equals key under _comparer, or -1; a
        /// null key throws here, so every keyed member rejects null.
        /// </summary>
        private int IndexOf(TKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            for (int i = 0; i < _items.Count; i++)
                if (_comparer.Equals(_items[i].Key, key))
                    return i;
            return -1;
        }

        /// <inheritdoc />
        public TValue this[TKey key]
        {
            get
            {
                int index = IndexOf(key);
                if (index < 0)
                    throw new KeyNotFoundException($"The key '{key}' was not present in the dictionary.");
                return _items[index].Value;
            }
            set
            {
                // An existing key is overwritten at its index, storing the new key object as well,
                // and a missing key is appended. E.g. with entries a,b, setting a keeps the order
                // a,b, while setting c gives a,b,c.
                int index = IndexOf(key);
                if (index < 0)
                    _items.Add(new KeyValuePair<TKey, TValue>(key, value));
                else
                    _items[index] = new KeyValuePair<TKey, TValue>(key, value);
            }
        }

        /// <inheritdoc />
        public ICollection<TKey> Keys => _items.Select(kvp => kvp.Key).ToList();

        /// <inheritdoc />
        public ICollection<TValue> Values => _items.Select(kvp => kvp.Value).ToList();

        /// <inheritdoc />
        public int Count => _items.Count;

        /// <inheritdoc />
        public bool IsReadOnly => false;

        /// <inheritdoc />
        public void Add(TKey key, TValue value)
        {
            if (IndexOf(key) >= 0)
                throw new ArgumentException($"An item with the key '{key}' has already been added.", nameof(key));
            _items.Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        /// <inheritdoc />
        public bool ContainsKey(TKey key)
        {
            return IndexOf(key) >= 0;
        }

        /// <inheritdoc />
        public bool Remove(TKey key)
        {
            int index = IndexOf(key);
            if (index < 0)
                return false;
            _items.RemoveAt(index);
            return true;
        }

        /// <inheritdoc />
        public bool TryGetValue(TKey key, out TValue value)
        {
            int index = IndexOf(key);
            // A missing key gives the default of TValue, e.g. 0 for int.
            value = index < 0 ? default : _items[index].Value;
            return index >= 0;
        }

        /// <inheritdoc />
        public void Clear()
        {
            _items.Clear();
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            // Keys compare with _comparer, but values compare with the default comparer of TValue.
            return TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both key and value match; a key that holds another value is left
            // in place and false is returned.
            return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

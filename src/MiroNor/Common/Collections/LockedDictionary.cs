using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Collections
{
    /// <summary>
    /// A dictionary whose members take a lock, so that any thread may use it. Enumeration, <see cref="Keys"/>
    /// and <see cref="Values"/> give a copy taken at the time of the call.
    /// </summary>
    public sealed class LockedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// The dictionary is also the lock object for every member.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _dict;

        public LockedDictionary()
        {
            _dict = new Dictionary<TKey, TValue>();
        }

        /// <summary>
        /// A null comparer makes Dictionary use the default comparer.
        /// </summary>
        public LockedDictionary(IEqualityComparer<TKey> comparer)
        {
            _dict = new Dictionary<TKey, TValue>(comparer);
        }

        /// <summary>
        /// Returns the value of <paramref name="key"/>, adding the one <paramref name="valueFactory"/> makes if there is none.
        /// The factory runs inside the lock, so it is called at most once per key.
        /// </summary>
        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
        {
            if (valueFactory == null)
                throw new ArgumentNullException(nameof(valueFactory));

            // The lookup and the add happen under one lock, so two threads asking for the same key
            // get the same value. A slow factory blocks every other member. If the factory throws,
            // nothing is added. If the factory adds the same key itself, the Add below throws.
            lock (_dict)
            {
                if (!_dict.TryGetValue(key, out var value))
                {
                    value = valueFactory(key);
                    _dict.Add(key, value);
                }
                return value;
            }
        }

        /// <inheritdoc />
        public TValue this[TKey key]
        {
            get { lock (_dict) return _dict[key]; }
            set { lock (_dict) _dict[key] = value; }
        }

        /// <inheritdoc />
        public ICollection<TKey> Keys
        {
            // Returns an array snapshot. It does not follow later changes, and adding to it
            // throws.
            get { lock (_dict) return _dict.Keys.ToArray(); }
        }

        /// <inheritdoc />
        public ICollection<TValue> Values
        {
            get { lock (_dict) return _dict.Values.ToArray(); }
        }

        /// <inheritdoc />
        public int Count
        {
            get { lock (_dict) return _dict.Count; }
        }

        /// <inheritdoc />
        public bool IsReadOnly => false;

        /// <inheritdoc />
        public void Add(TKey key, TValue value)
        {
            lock (_dict) _dict.Add(key, value);
        }

        /// <inheritdoc />
        public bool ContainsKey(TKey key)
        {
            lock (_dict) return _dict.ContainsKey(key);
        }

        /// <inheritdoc />
        public bool Remove(TKey key)
        {
            lock (_dict) return _dict.Remove(key);
        }

        /// <inheritdoc />
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_dict) return _dict.TryGetValue(key, out value);
        }

        /// <inheritdoc />
        public void Clear()
        {
            lock (_dict) _dict.Clear();
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            KeyValuePair<TKey, TValue>[] copy;
            // The snapshot is taken under the lock, and the enumeration runs without it.
            lock (_dict) copy = _dict.ToArray();
            return ((IEnumerable<KeyValuePair<TKey, TValue>>)copy).GetEnumerator();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            // Matches on both key and value, through Dictionary's own pair lookup.
            lock (_dict) return ((ICollection<KeyValuePair<TKey, TValue>>)_dict).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            lock (_dict) ((ICollection<KeyValuePair<TKey, TValue>>)_dict).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            lock (_dict) return ((ICollection<KeyValuePair<TKey, TValue>>)_dict).Remove(item);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

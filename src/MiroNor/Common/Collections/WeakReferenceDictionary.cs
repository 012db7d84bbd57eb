/*
 * Maps keys to values through WeakReference, so the dictionary keeps keys alive but not values. It
 * is backed by a plain Dictionary and takes no locks. Collected values leave dead entries behind
 * until ContainsKey, TryGetValue or the getter finds them and removes them, or RemoveDeadValues
 * sweeps them all. Count, Keys, Values and enumeration skip dead entries without removing them,
 * and since collection can happen at any time, two such reads may disagree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Collections
{
    public sealed class WeakReferenceDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary where TValue : class
    {
        private readonly Dictionary<TKey, WeakReference<TValue>> _innerDictionary;

        public WeakReferenceDictionary()
        {
            _innerDictionary = new Dictionary<TKey, WeakReference<TValue>>();
        }

        public WeakReferenceDictionary(IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            // Each source value is wrapped in its own weak reference.
            _innerDictionary = source.Select(kvp => kvp.WithValue(value => new WeakReference<TValue>(value))).ToDictionary();
        }

        /// <summary>
        /// Walks every entry on each call and counts only the values alive at that moment.
        /// </summary>
        public int Count =>_innerDictionary.Count(kvp => kvp.Value.IsAlive);

        public void RemoveDeadValues()
        {
            // Dead keys are gathered into a list first, since removing from the Dictionary while
            // enumerating it would throw.
            foreach (var key in _innerDictionary.Where(kvp => !kvp.Value.IsAlive).Select(kvp => kvp.Key).ToList())
            {
                Remove(key);
            }
        }

        /// <summary>
        /// Throws ArgumentException for a key already present, even one whose value has been
        /// collected but not yet removed.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            _innerDictionary.Add(key, new WeakReference<TValue>(value));
        }
        
        public bool Remove(TKey key)
        {
            return _innerDictionary.Remove(key);
        }

        public void Clear()
        {
            _innerDictionary.Clear();
        }

        public TValue GetOrAddValue(TKey key, Func<TValue> creator)
        {
            // ContainsKey drops a dead entry first, so both missing and collected keys receive a
            // fresh empty reference before GetOrSet is called on it.
            if (!ContainsKey((key)))
            {
                _innerDictionary[key] = new WeakReference<TValue>();
            }

            return _innerDictionary[key].GetOrSet(creator);
        }

        public bool ContainsKey(TKey key)
        {
            if (!_innerDictionary.TryGetValue(key, out var kvp))
            {
                return false;
            }

            // The second IsAlive check can also turn false if collection happens between the two
            // reads.
            if (!kvp.IsAlive)
            {
                Remove(key);
            }

            return kvp.IsAlive;
        }

        public TValue this[TKey key]
        {
            get
            {
                // A missing key throws from the inner dictionary; a collected value removes the
                // entry, then throws its own KeyNotFoundException.
                if (!_innerDictionary[key].TryGet(out var value))
                {
                    _innerDictionary.Remove(key);
                    throw new KeyNotFoundException("The value is already garbage collected.");
                }

                return value;
            }
            // Replaces the reference outright, so unlike Add it never fails on an existing or dead
            // key.
            set => _innerDictionary[key] = new WeakReference<TValue>(value);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (!_innerDictionary.TryGetValue(key, out var reference))
            {
                value = default;
                return false;
            }

            if (reference.TryGet(out value))
            {
                return true;
            }

            Remove(key);
            return false;
        }

        public IEnumerable<TKey> Keys => _innerDictionary.Where(kvp => kvp.Value.IsAlive).Select(kvp => kvp.Key);
        /// <summary>
        /// Values comes from the enumerator while Keys filters on IsAlive, so their counts can
        /// differ if values are collected in between.
        /// </summary>
        public IEnumerable<TValue> Values => this.Select(kvp => kvp.Value);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The iterator is lazy and leaves dead entries in place; changing the dictionary
            // during enumeration makes the inner enumerator throw.
            foreach (var kvp in _innerDictionary)
            {
                if (kvp.Value.TryGet(out var value))
                {
                    yield return new KeyValuePair<TKey, TValue>(kvp.Key, value);
                }
            }
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            // Matches only when the key's value is still alive and Equals the given value.
            return TryGetValue(item.Key, out var value) && value.Equals(item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes by key alone, whatever value the pair carries.
            return Remove(item.Key);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Copies only the live pairs, so the array may receive fewer items than the inner
            // dictionary holds.
            this.Select(i => i).ToList().CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => false;

        /// <summary>
        /// Both return read-only snapshot lists of the live entries.
        /// </summary>
        ICollection<TKey> IDictionary<TKey, TValue>.Keys => Keys.ToList().AsReadOnly();
        ICollection<TValue> IDictionary<TKey, TValue>.Values => Values.ToList().AsReadOnly();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        object IDictionary.this[object key]
        {
            get => this[(TKey) key];
            set => this[(TKey) key] = (TValue)value;
        }
        
        bool IDictionary.IsReadOnly => false;
        bool IDictionary.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        /// <summary>
        /// The dictionary exposes no object to lock on.
        /// </summary>
        object ICollection.SyncRoot => throw new NotSupportedException();

        ICollection IDictionary.Keys => Keys.ToList();
        ICollection IDictionary.Values => Values.ToList();

        bool IDictionary.Contains(object key)
        {
            return key is TKey k && ContainsKey(k);
        }

        void IDictionary.Clear()
        {
            Clear();
        }

        void IDictionary.Add(object key, object value)
        {
            Add((TKey) key, (TValue) value);
        }

        void IDictionary.Remove(object key)
        {
            Remove((TKey) key);
        }

        /// <summary>
        /// The target array receives KeyValuePair&lt;TKey, TValue&gt; items for the live entries
        /// only.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)this.ToList()).CopyTo(array, index);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            // Built over this instance, so the non-generic enumeration also skips collected
            // values.
            return new DictionaryEnumerator<TKey, TValue>(this);
        }
    }
}

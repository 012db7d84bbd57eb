using System;
using System.Collections;
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Collections
{
    /// <summary>
    /// Represents a bidirectional map, enabling two-way lookups with type safety both ways. The
    /// keys and values must be unique.
    /// </summary>
    public sealed class BidirectionalDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Both maps always hold the same pairs, one per direction, so every write below changes
        /// both. When TKey and TValue are the same type, the key and value overloads are ambiguous
        /// and calls to them do not compile.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _keyToValue = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> _valueToKey = new Dictionary<TValue, TKey>();

        public BidirectionalDictionary()
        {
        }

        public BidirectionalDictionary(IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            // Pairs are added in source order, and the first repeated key or value throws
            // ArgumentException out of the constructor.
            source.ForEach(kvp => Add(kvp.Key, kvp.Value));
        }

        /// <summary>Gets the value associated with a given key.</summary>
        /// <remarks>Throws a KeyNotFoundException if the key does not exist.</remarks>
        public TValue this[TKey key] => _keyToValue[key];

        /// <summary>Gets the key associated with a given value.</summary>
        /// <remarks>Throws a KeyNotFoundException if the value does not exist.</remarks>
        public TKey this[TValue val] => _valueToKey[val];

        /// <summary>
        /// Tries to find the value that is associated with the specified key.
        /// </summary>
        /// <param name="key">The key to search for.</param>
        /// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, the type's default value.</param>
        /// <returns>true if the <see cref="BidirectionalDictionary{TKey,TValue}"/> contains an element with the specified key; otherwise, false.</returns>
        public bool TryGet(TKey key, out TValue value) => _keyToValue.TryGetValue(key, out value);

        /// <summary>
        /// Tries to find the key that is associated with the specified value.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        /// <param name="key">When this method returns, contains the key associated with the specified value, if the value is found; otherwise, the type's default value.</param>
        /// <returns>true if the <see cref="BidirectionalDictionary{TKey,TValue}"/> contains an element with the specified value; otherwise, false.</returns>
        public bool TryGet(TValue value, out TKey key) => _valueToKey.TryGetValue(value, out key);

        /// <summary>
        /// Adds the specified key and value to the dictionary.
        /// </summary>
        /// <param name="key">The key to add.</param>
        /// <param name="value">The value to add.</param>
        public void Add(TKey key, TValue value)
        {
            // Both checks run before either map is written, so a rejected pair leaves neither map
            // changed. Without them, a repeated value would leave its key behind in _keyToValue
            // only.
            if (_keyToValue.ContainsKey(key)) throw new ArgumentException("An item with the same key has already been added.");
            if (_valueToKey.ContainsKey(value)) throw new ArgumentException("An item with the same value has already been added.");

            _keyToValue.Add(key, value);
            _valueToKey.Add(value, key);
        }

        /// <summary>
        /// Removes the value with the specified key.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        public bool Remove(TKey key)
        {
            TValue value;
            // The value is looked up first because it is the key of the reverse entry that must go
            // too.
            if (!_keyToValue.TryGetValue(key, out value))
                return false;

            _keyToValue.Remove(key);
            _valueToKey.Remove(value);
            return true;
        }

        /// <summary>
        /// Removes the key with the specified value.
        /// </summary>
        /// <param name="value">The value of the element to remove.</param>
        public bool Remove(TValue value)
        {
            TKey key;
            // The key is looked up first because it is the key of the forward entry that must go
            // too.
            if (!_valueToKey.TryGetValue(value, out key))
                return false;

            _keyToValue.Remove(key);
            _valueToKey.Remove(value);
            return true;
        }

        /// <summary>
        /// Determines whether the dictionary contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the dictionary.</param>
        public bool Contains(TKey key)
        {
            return _keyToValue.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether the dictionary contains an element with the specified value.
        /// </summary>
        /// <param name="value">The value to locate in the dictionary.</param>
        public bool Contains(TValue value)
        {
            return _valueToKey.ContainsKey(value);
        }

        /// <summary>
        /// Enumerates in the key-to-value direction only.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _keyToValue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns an immutable one way dictionary.
        /// </summary>
        public ReadOnlyDictionary<TKey, TValue> ToDictionary()
        {
            return _keyToValue.AsReadOnly();
        }

        /// <summary>
        /// Returns an immutable one way dictionary.
        /// </summary>
        public ReadOnlyDictionary<TValue, TKey> ToInverseDictionary()
        {
            // The returned dictionary maps values to keys.
            return _valueToKey.AsReadOnly();
        }
    }
}

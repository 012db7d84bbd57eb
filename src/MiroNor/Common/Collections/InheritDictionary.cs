using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Collections
{
    /// <summary>
    ///     Collection indexed by key that inherit values from other
    ///     dictionary if the key is not overridden by this instance.
    /// </summary>
    [PublicAPI]
    [Serializable]
    // ReSharper disable PossibleMultipleEnumeration
    public sealed class InheritDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary
    {
        /// <summary>
        /// Never written through: every write lands in _overridden, while reads look the parent up
        /// live, so later changes to the parent show through unless a key is overridden.
        /// </summary>
        private readonly IDictionary<TKey, TValue> _inherited;
        private readonly IDictionary<TKey, TValue> _overridden;

        /// <summary>
        ///     New instance.
        /// </summary>
        /// <param name="parent">Parent dictionary to be inherited.</param>
        /// <exception cref="ArgumentNullException"><paramref name="parent" /> is null.</exception>
        public InheritDictionary([NotNull] IDictionary<TKey, TValue> parent)
        {
            _inherited = parent ?? throw new ArgumentNullException(nameof(parent));
            // When the parent is a Dictionary, the overrides reuse its comparer so that a key
            // found in the parent is also matched as the same key in the overrides. Any other
            // parent gets the default comparer.
            _overridden = _inherited is Dictionary<TKey, TValue> dic ? new Dictionary<TKey, TValue>(dic.Comparer) : new Dictionary<TKey, TValue>();
        }

        /// <summary>
        ///     New instance.
        /// </summary>
        /// <param name="parent">Parent dictionary to be inherited.</param>
        /// <param name="comparer">Equality comparer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="parent" /> is null.</exception>
        public InheritDictionary([NotNull] IDictionary<TKey, TValue> parent, [NotNull] IEqualityComparer<TKey> comparer)
        {
            if (comparer == null) throw new ArgumentNullException(nameof(comparer));
            _inherited = parent ?? throw new ArgumentNullException(nameof(parent));
            // The comparer applies only to the overrides. Parent lookups keep using the parent's
            // own comparer.
            _overridden = new Dictionary<TKey, TValue>(comparer);
        }

        /// <summary>
        ///     New instance.
        /// </summary>
        /// <param name="parent">Parent dictionary to be inherited.</param>
        /// <param name="overrides">Dictionary with override values</param>
        /// <exception cref="ArgumentNullException"><paramref name="parent" /> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="overrides" /> is null.</exception>
        /// <remarks>
        ///     If value is changed in <paramref name="overrides" /> this instance will
        ///     be reflected in the value in <see cref="InheritDictionary{TKey,TValue}" /> since it
        ///     track the original instance of <paramref name="overrides" />.
        /// </remarks>
        public InheritDictionary([NotNull] IDictionary<TKey, TValue> parent, [NotNull] IDictionary<TKey, TValue> overrides)
        {
            _inherited = parent ?? throw new ArgumentNullException(nameof(parent));
            // The overrides instance is kept, not copied, so writes made through this dictionary
            // go into the caller's dictionary.
            _overridden = overrides ?? throw new ArgumentNullException(nameof(overrides));
        }

        /// <inheritdoc />
        public TValue this[[NotNull] TKey key]
        {
            get
            {
                if (key == null) throw new ArgumentNullException(nameof(key));
                // An override wins. Otherwise the parent's indexer decides, and it throws when the
                // key is in neither dictionary.
                return _overridden.TryGetValue(key, out TValue v) ? v : _inherited[key];
            }
            set
            {
                if (key == null) throw new ArgumentNullException(nameof(key));
                // Setting never touches the parent; it only shadows the parent's value.
                _overridden[key] = value;
            }
        }

        /// <inheritdoc />
        public IEnumerable<TKey> Keys => _overridden.Keys.Concat(_inherited.Keys.WhereNot(_overridden.ContainsKey));

        /// <inheritdoc />
        public IEnumerable<TValue> Values => this.Select(kvp => kvp.Value);

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="key" /> is null.</exception>
        public bool ContainsKey([NotNull] TKey key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            return _overridden.ContainsKey(key) || _inherited.ContainsKey(key);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="key" /> is null.</exception>
        public bool TryGetValue([NotNull] TKey key, out TValue value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            // Overrides are asked first, so a shadowed parent value is never returned.
            return _overridden.TryGetValue(key, out value) || _inherited.TryGetValue(key, out value);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="key" /> is null.</exception>
        public void Add([NotNull] TKey key, TValue value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            _overridden.Add(key, value);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="key" /> is null.</exception>
        public bool Remove([NotNull] TKey key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            // Removes only the override. If the parent holds the key, its value shows again,
            // ContainsKey stays true, and a key that is only inherited returns false.
            return _overridden.Remove(key);
        }

        /// <inheritdoc />
        public void Clear()
        {
            // Inherited entries survive, so afterwards the count equals the parent's count.
            _overridden.Clear();
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Overrides come first, then parent entries whose key is not overridden, so each key
            // appears once. Keys uses the same order. Both are lazy and read the live dictionaries
            // when enumerated.
            return _overridden.Concat(_inherited.Where(kvp => !_overridden.ContainsKey(kvp.Key))).GetEnumerator();
        }

        #region Explicit Inherit IDictionary

        /// <summary>
        /// Each call walks every entry. Example: parent {a, b} and overrides {b, c} give 3, not 4.
        /// </summary>
        int ICollection<KeyValuePair<TKey, TValue>>.Count => ((ICollection) this).Count;
        ICollection<TKey> IDictionary<TKey, TValue>.Keys => Keys.ToList();
        ICollection<TValue> IDictionary<TKey, TValue>.Values => Values.ToList();
        /// <summary>
        /// Writes go only to the overrides, so their flag is the one that matters.
        /// </summary>
        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => _overridden.IsReadOnly;

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            // Compares the effective value, so a parent pair shadowed by an override is not
            // contained.
            return TryGetValue(item.Key, out TValue value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // Only a pair stored in the overrides can be removed. A pair that is only inherited
            // returns false.
            return _overridden.Remove(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            this.Select(i => i).ToList().CopyTo(array, arrayIndex);
        }

        #endregion

        #region Explicit Implementation of IDictionary

        bool IDictionary.IsReadOnly => _overridden.IsReadOnly;

        /// <summary>
        /// Falls back to IsReadOnly when the overrides do not implement the non-generic
        /// IDictionary.
        /// </summary>
        bool IDictionary.IsFixedSize => _overridden is IDictionary dic ? dic.IsFixedSize : _overridden.IsReadOnly;

        object IDictionary.this[object key]
        {
            // A key of another type throws InvalidCastException. A null key passes the cast and
            // the typed indexer rejects it.
            get => this[(TKey) key];
            set => this[(TKey) key] = (TValue) value;
        }

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => throw new NotSupportedException();

        int ICollection.Count => this.Select(i => i).Count();

        ICollection IDictionary.Keys => Keys.ToList();

        ICollection IDictionary.Values => Values.ToList();

        void IDictionary.Add(object key, object value)
        {
            Add((TKey) key, (TValue) value);
        }

        bool IDictionary.Contains(object key)
        {
            // Returns false instead of throwing for null or for a key of another type.
            return key is TKey k && ContainsKey(k);
        }

        void IDictionary.Remove(object key)
        {
            Remove((TKey) key);
        }

        // fill array with all the elements.
        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            ((ICollection) this.Select(i => i).ToList()).CopyTo(array, index);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return new DictionaryEnumerator<TKey, TValue>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}

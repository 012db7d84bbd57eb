/*
 * Wraps an IDictionary in a read-only view: reads forward to the wrapped dictionary, and every
 * mutating member throws NotSupportedException. The source is held by reference, not copied, so
 * later changes to it show through. Non-generic IDictionary and ICollection members reuse the
 * source's own non-generic implementation when it has one and otherwise build lists or an
 * enumerator. Equality and hash code come straight from the source, and the DataContract
 * attributes serialize only the wrapped dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Collections
{
    [DataContract(Namespace = "")]
    public sealed class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, IEquatable<ReadOnlyDictionary<TKey, TValue>>, IDictionary
    {
        /// <summary>
        /// Marked as a data member so serialization round-trips the wrapped dictionary through this
        /// private field.
        /// </summary>
        [DataMember] private IDictionary<TKey, TValue> Source;

        /// <summary>
        /// The view starts empty and stays so unless deserialization replaces Source.
        /// </summary>
        public ReadOnlyDictionary()
        {
            Source = new Dictionary<TKey, TValue>();
        }

        public ReadOnlyDictionary(IDictionary<TKey, TValue> source)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public TValue this[TKey key]
        {
            get => Source[key];
            // The setter exists only to satisfy IDictionary<TKey, TValue>.
            set => throw new NotSupportedException();
        }

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;

        public ICollection<TKey> Keys => Source.Keys;
        public ICollection<TValue> Values => Source.Values;

        public int Count => Source.Count;

        /// <summary>
        /// Always true here, while the non-generic IsReadOnly below reports the source's own flag
        /// instead.
        /// </summary>
        public bool IsReadOnly => true;

        public bool ContainsKey(TKey key) => Source.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => Source.TryGetValue(key, out value);

        public bool Equals(ReadOnlyDictionary<TKey, TValue> other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other == null)
            {
                return false;
            }

            // Two views compare equal exactly when their sources do by the sources' own Equals,
            // which for a plain Dictionary means being the same instance.
            return Source.Equals(other.Source);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ReadOnlyDictionary<TKey, TValue>);
        }

        public override int GetHashCode()
        {
            return Source.GetHashCode();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return Source.GetEnumerator();
        }

        void IDictionary<TKey, TValue>.Add(TKey key, TValue value) { throw new NotSupportedException(); }
        bool IDictionary<TKey, TValue>.Remove(TKey key) { throw new NotSupportedException(); }
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) { throw new NotSupportedException(); }
        void ICollection<KeyValuePair<TKey, TValue>>.Clear() { throw new NotSupportedException(); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) { throw new NotSupportedException(); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) { return Source.Contains(item); }
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { Source.CopyTo(array, arrayIndex); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        object IDictionary.this[object key]
        {
            get => this[(TKey)key];
            // The casts run before the throwing setter, so a wrongly typed key or value raises
            // InvalidCastException instead of NotSupportedException.
            set => this[(TKey)key] = (TValue)value;
        }
        
        /// <summary>
        /// These reflect the source, so they can read false even though every write through this
        /// view throws.
        /// </summary>
        bool IDictionary.IsReadOnly => Source is IDictionary d && d.IsReadOnly;
        bool IDictionary.IsFixedSize => Source is IDictionary d && d.IsFixedSize;
        
        bool ICollection.IsSynchronized => Source is ICollection d && d.IsSynchronized;
        object ICollection.SyncRoot
        {
            get
            {
                if (Source is ICollection d)
                {
                    return d.SyncRoot;
                }
                // Without a non-generic source there is no object to lock on.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sources that are not non-generic dictionaries get a fresh list copy on each access.
        /// </summary>
        ICollection IDictionary.Keys => Source is IDictionary d ? d.Keys : (ICollection)Source.Keys.ToList();
        ICollection IDictionary.Values => Source is IDictionary d ? d.Values : (ICollection)Source.Values.ToList();

        /// <summary>
        /// A key of the wrong type yields false rather than a cast exception.
        /// </summary>
        bool IDictionary.Contains(object key) { return key is TKey k && ContainsKey(k); }

        void IDictionary.Clear() { throw new NotSupportedException(); }
        void IDictionary.Add(object key, object value) { throw new NotSupportedException(); }
        void IDictionary.Remove(object key) { throw new NotSupportedException(); }
        
        void ICollection.CopyTo(Array array, int index)
        {
            if (Source is ICollection d)
            {
                d.CopyTo(array, index);
                return;
            }

            // The fallback copies KeyValuePair<TKey, TValue> items into the target array.
            Source.ToArray().CopyTo(array, index);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            if (Source is IDictionary d)
            {
                return d.GetEnumerator();
            }

            // Non-generic sources supply their own enumerator; others are wrapped in
            // DictionaryEnumerator.
            return new DictionaryEnumerator<TKey, TValue>(Source);
        }
    }
}

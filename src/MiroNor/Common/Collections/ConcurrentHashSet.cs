using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Collections
{
    /// <summary>
    /// Provides a thread-safe, concurrent hashset collection.
    /// </summary>
    public class ConcurrentHashSet<T> : ICollection<T>
    {
        /// <summary>
        /// Members are the keys; values are always null. ConcurrentDictionary rejects null keys
        /// with ArgumentNullException, hence NotNull on item parameters.
        /// </summary>
        [NotNull] 
        private readonly ConcurrentDictionary<T, object> _items;

        /// <summary>Initializes a new instance of the <see cref="ConcurrentHashSet{T}"/> class that is empty and uses the default <see cref="IEqualityComparer{T}" /> for the type.</summary>
        public ConcurrentHashSet()
        {
            _items = new ConcurrentDictionary<T, object>();
            Comparer = EqualityComparer<T>.Default;
        }

        /// <summary>Initializes a new instance of the <see cref="ConcurrentHashSet{T}"/> class that contains elements copied from the specified <see cref="IEnumerable{T}"/> and uses the default <see cref="IEqualityComparer{T}" /> for the type.</summary>
        public ConcurrentHashSet([NotNull][InstantHandle] IEnumerable<T> collection)
            : this(collection, EqualityComparer<T>.Default)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ConcurrentHashSet{T}"/> class that uses the specified <see cref="IEqualityComparer{T}" />.</summary>
        /// <exception cref="System.ArgumentNullException">The comparer is null.</exception>
        public ConcurrentHashSet([NotNull] IEqualityComparer<T> comparer)
        {
            _items = new ConcurrentDictionary<T, object>(comparer);
            Comparer = comparer;
        }

        /// <summary>Initializes a new instance of the <see cref="ConcurrentHashSet{T}"/> class that contains elements copied from the specified <see cref="IEnumerable{T}"/> and uses the specified <see cref="IEqualityComparer{T}" />.</summary>
        /// <exception cref="System.ArgumentNullException">The comparer is null.</exception>
        public ConcurrentHashSet([NotNull][InstantHandle] IEnumerable<T> collection, [NotNull] IEqualityComparer<T> comparer)
        {
            // A duplicate in collection, by comparer, makes ConcurrentDictionary throw
            // ArgumentException instead of being merged.
            _items = new ConcurrentDictionary<T, object>(collection.Select(item => new KeyValuePair<T, object>(item, null)), comparer);
            Comparer = comparer;
        }

        /// <summary>Gets the number of elements contained in the <see cref="ConcurrentHashSet{T}"/>.</summary>
        public int Count => _items.Count;

        /// <summary>Gets the <see cref="System.Collections.Generic.IEqualityComparer{T}"/> that is used to determine equality of keys for the dictionary</summary>
        [NotNull]
        public IEqualityComparer<T> Comparer { get; }

        /// <summary>Check if HashSet contains item. Return true if found.</summary>
        public bool Contains([NotNull] T item)
        {
            return _items.ContainsKey(item);
        }

        /// <summary>Insert a single item to HashSet. Return true if succesful.</summary>
        public bool Add([NotNull]T item)
        {
            // TryAdd returns false when the item is already present, so Add reports whether the
            // item was new.
            return _items.TryAdd(item, null);
        }

        /// <summary>Remove all items from the HashSet.</summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>Remove an item from the HashSet. Return true if succesful.</summary>
        public bool Remove([NotNull] T item)
        {
            return _items.TryRemove(item, out _);
        }

        /// <summary>Modifies the current <see cref="ConcurrentHashSet{T}"/> object to contain all elements that are present in itself, the specified collection, or both.</summary>
        /// <exception cref="System.ArgumentNullException">The <paramref name="other">collection</paramref> is null.</exception>
        public void UnionWith([NotNull][InstantHandle] IEnumerable<T> other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            foreach (var item in other)
                _items.TryAdd(item, null);
        }

        /// <summary>Modifies the current <see cref="ConcurrentHashSet{T}"/> object to contain only elements that are present in that object and in the specified collection.</summary>
        public void IntersectWith([NotNull][InstantHandle] IEnumerable<T> other)
        {
            // The fast path needs a set using the same comparer. Otherwise other is copied into a
            // HashSet with this comparer, so membership is decided the same way on both sides.
            if (!TryCastSet(other, out var set))
                set = new HashSet<T>(other, Comparer);
            // Items to drop are listed first and removed afterwards, so removal does not run
            // inside the enumeration of this set.
            this.WhereNot(set.Contains)
                .ToList()
                .ForEach(item => Remove(item));
        }

        /// <summary>Removes all elements in the specified collection from the current <see cref="ConcurrentHashSet{T}"/> object.</summary>
        /// <exception cref="System.ArgumentNullException">The <paramref name="other">collection</paramref> is null.</exception>
        public void ExceptWith([NotNull][InstantHandle] IEnumerable<T> other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            foreach (var item in other)
                Remove(item);
        }

        /// <summary>Determines whether a <see cref="ConcurrentHashSet{T}"/> object is a subset of the specified collection.</summary>
        public bool IsSubsetOf([NotNull][InstantHandle] IEnumerable<T> other)
        {
            // Without a matching set, the distinct items of other found here are counted, and the
            // subset holds when that count reaches Count. E.g. this {1,2}, other [2,2,1,3]:
            // members {1,2}, 2 == Count, true.
            if (TryCastSet(other, out var set))
                return this.All(set.Contains);
            var members = new HashSet<T>(Comparer);
            foreach (var item in other.Where(Contains))
                members.Add(item);
            return members.Count == Count;
        }

        /// <summary>Determines whether a <see cref="ConcurrentHashSet{T}"/> object is a superset of the specified collection.</summary>
        /// <exception cref="System.ArgumentNullException">The <paramref name="other">collection</paramref> is null.</exception>
        public bool IsSupersetOf([NotNull][InstantHandle] IEnumerable<T> other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            // An empty set can only be a superset of an empty collection.
            if (_items.Count == 0)
                return !other.Any();

            return other.All(Contains);
        }

        /// <summary>Determines whether the current <see cref="ConcurrentHashSet{T}"/> object and a specified collection share common elements.</summary>
        /// <exception cref="System.ArgumentNullException">The <paramref name="other">collection</paramref> is null.</exception>
        public bool Overlaps([NotNull][InstantHandle] IEnumerable<T> other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            if (_items.Count == 0)
                return false;

            return other.Any(Contains);
        }

        /// <summary>Determines whether a <see cref="ConcurrentHashSet{T}"/> object and the specified collection contain the same elements.</summary>
        /// <exception cref="System.ArgumentNullException">The <paramref name="other">collection</paramref> is null.</exception>
        public bool SetEquals([NotNull][InstantHandle] IEnumerable<T> other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            // Equal counts plus every element of set being here prove equality only when both use
            // the same comparer, which TryCastSet checks.
            if (TryCastSet(other, out var set))
                return Count == set.Count && set.All(Contains);
            var members = new HashSet<T>(Comparer);
            // Stops at the first item not held here. Otherwise the distinct matches must cover
            // Count. E.g. this {1,2}, other [1,1]: members {1}, 1 != 2, false.
            foreach (var item in other)
            {
                if (!Contains(item))
                    return false;
                members.Add(item);
            }
            return members.Count == Count;
        }

        /// <summary>Copies the elements of the <see cref="ConcurrentHashSet{T}" /> to an array, starting at the specified array index.</summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(arrayIndex), arrayIndex, "arrayIndex should not be negative.");
            // Compared as a subtraction, which cannot overflow since 0 <= arrayIndex <= Length.
            // arrayIndex equal to Length passes only for an empty set.
            if (arrayIndex > array.Length || _items.Count > array.Length - arrayIndex)
                throw new ArgumentException("array is not large enough to hold all items", nameof(array));
            _items.Keys.CopyTo(array, arrayIndex);
        }

        /// <summary>Returns an enumerator that iterates through the <see cref="ConcurrentDictionary{TKey,TValue}.KeyCollection"/>.</summary>
        public IEnumerator<T> GetEnumerator()
        {
            // Keys returns a copy taken at this call, so changes made during iteration are not
            // seen.
            return _items.Keys.GetEnumerator();
        }

        private bool TryCastSet([NotNull][NoEnumeration]IEnumerable<T> other, out ICollection<T> set)
        {
            // set is assigned even when the comparers differ, but then false is returned. Callers
            // must use set only on true.
            if (other is ConcurrentHashSet<T> chs)
            {
                set = chs;
                return Comparer.Equals(chs.Comparer);
            }
            if (other is HashSet<T> hs)
            {
                set = hs;
                return Comparer.Equals(hs.Comparer);
            }
            set = null;
            return false;
        }
        bool ICollection<T>.IsReadOnly => false;
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

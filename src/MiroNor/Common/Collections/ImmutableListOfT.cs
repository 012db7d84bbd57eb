using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Collections
{
    /// <summary>
    ///     Immutable list of element.
    /// </summary>
    /// <typeparam name="T">Type of items.</typeparam>
    /// <remarks>
    ///     Since this is a class, a copy always must be maintained in the source location.
    ///     In other words, you cannot treat it as structure, it will not throw any error
    ///     but will not do what you expected.
    ///     Since it's class, syntax sugar like <c>list[i]+=5</c> will not operate.
    /// </remarks>
    [PublicAPI]
    public sealed class ImmutableList<T> : IImmutableList<T>
    {
        /// <summary>
        ///     Empty immutable list.
        /// </summary>
        [NotNull]
        public static readonly ImmutableList<T> Empty = new ImmutableList<T>(new T[0]);

        /// <summary>
        ///     Storage to the immutable list.
        /// </summary>
        [NotNull]
        private readonly T[] _array;

        /// <summary>
        ///     The immutable list.
        /// </summary>
        /// <param name="array">Internal array.</param>
        private ImmutableList([NotNull] T[] array)
        {
            // The array is kept without copying, so the list owns it from here on. Every caller
            // passes a freshly built array that nothing else holds, and nothing writes to it
            // afterwards. That is what keeps the list unchanged.
            _array = array;
        }

        /// <summary>
        ///     Create immutable list of items.
        /// </summary>
        /// <param name="items">Source items.</param>
        /// <returns>New list of items.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="items" /> is null.</exception>
        [NotNull]
        public static ImmutableList<T> New([NotNull] params T[] items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            // Empty input returns the shared Empty instance without allocating.
            if (items.Length == 0) return Empty;
            // The params array belongs to the caller, so it is cloned. Later writes to it must not
            // show through the list.
            return new ImmutableList<T>((T[]) items.Clone());
        }

        /// <summary>
        ///     Create immutable list of items.
        /// </summary>
        /// <param name="source">Sources items.</param>
        /// <returns>New list of items.</returns>
        /// <exception cref="ArgumentNullException">If argument is null.</exception>
        [NotNull]
        public static ImmutableList<T> New([NotNull] [InstantHandle] IEnumerable<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // An ImmutableList cannot change, so the same instance is handed back instead of a
            // copy.
            if (source is ImmutableList<T> immediate) return immediate;
            // ToArray always produces a new array, so the list does not share storage with source.
            T[] array = source.ToArray();
            if (array.Length == 0) return Empty;
            return new ImmutableList<T>(array);
        }

        #region Getter and Operator Overriding

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when index is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when index is equal to or greater than <see cref="Count" />.</exception>
        public T this[int index]
        {
            get
            {
                if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), "index should be greater than zero");
                if (index >= _array.Length) throw new ArgumentOutOfRangeException(nameof(index), "index should be less than Count");
                return _array[index];
            }
        }

        /// <inheritdoc />
        public int Count => _array.Length;

        /// <inheritdoc />
        public bool Contains(T item)
        {
            // Array.IndexOf compares with the default equality comparer for T.
            return Array.IndexOf(_array, item) != -1;
        }

        /// <inheritdoc />
        public int IndexOf(T item, int startIndex = 0)
        {
            return Array.IndexOf(_array, item, startIndex);
        }

        /// <inheritdoc />
        public int IndexOf(T item, int startIndex, int count)
        {
            return Array.IndexOf(_array, item, startIndex, count);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when index is less than zero.</exception>
        /// <exception cref="ArgumentException">Thrown when index+count is greater than Count.</exception>
        [NotNull]
        public IImmutableList<T> GetRange(int index, int count)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), $"index can not be less than 0. index: {index}");
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count), $"count can not be less than 0. count: {count}");
            // Written as index > Count - count rather than index + count > Count, so a large index
            // cannot overflow. For example, index = int.MaxValue and count = 1 would wrap the sum
            // to a negative value and pass.
            if (index > _array.Length - count) throw new ArgumentException(nameof(count), $"index+count can not be greater than Count ({_array.Length}). index: {index} count: {count}");
            if (count == 0) return Empty;
            // Bounds were checked above, so count equal to Count means index is 0 and the whole
            // list is asked for.
            if (_array.Length == count) return this;
            T[] array = new T[count];
            Array.Copy(_array, index, array, 0, count);
            return new ImmutableList<T>(array);
        }

        #endregion

        #region Add Operation

        /// <inheritdoc />
        [NotNull]
        public IImmutableList<T> Add(T item)
        {
            T[] array = new T[_array.Length + 1];
            Array.Copy(_array, array, _array.Length);
            array[array.Length - 1] = item;
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="items" /> is null.</exception>
        /// <remarks>
        ///     If you know the that items is <see cref="ICollection{T}" /> then chose <see cref="AddRange(ICollection{T})" />
        /// </remarks>
        [NotNull]
        public IImmutableList<T> AddRange([NotNull] [InstantHandle] IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            // On the shared empty list the result is just the items, and New builds its own copy.
            if (ReferenceEquals(this, Empty)) return New(items);

            // fastest route
            if (items is ICollection<T> collection) return AddRange(collection);

            // fast route
            if (!items.TryGetCountStatic(out int count)) return AddRange(items.ToList());
            if (count == 0) return this;
            int newCount = _array.Length + count;
            T[] array = new T[newCount];
            Array.Copy(_array, array, _array.Length);
            int j = _array.Length;
            // The pass assumes the sequence yields exactly the count found above. More items would
            // run past the array. Fewer would leave default values at the end.
            foreach (T item in items) array[j++] = item;
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="items" /> is null.</exception>
        [NotNull]
        public IImmutableList<T> AddRange([NotNull] ICollection<T> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            // New copies the collection through ToArray, so the caller's collection is not held.
            if (ReferenceEquals(this, Empty)) return New(items);
            if (items.Count == 0) return this;

            var array = new T[_array.Length + items.Count];
            Array.Copy(_array, array, _array.Length);
            // CopyTo must write exactly items.Count elements, matching the size allocated above.
            items.CopyTo(array, _array.Length);
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        [NotNull]
        public IImmutableList<T> AddRange([NotNull] params T[] items)
        {
            // Goes through the ICollection overload, which copies the caller's array into a new
            // one.
            return AddRange((ICollection<T>) items);
        }

        #endregion


        #region Insert Operation

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is greater than <see cref="Count" />.</exception>
        [NotNull]
        public IImmutableList<T> Insert(int index, T item)
        {
            CheckInsertIndex(index);
            T[] array = new T[_array.Length + 1];
            if (index != 0) Array.Copy(_array, array, index);
            // Everything from index onward shifts right by one. Example: Count 4, index 1. Element
            // 0 is kept, elements 1..3 go to 2..4, and the item lands at 1. When index equals
            // Count nothing shifts.
            if (index != _array.Length) Array.Copy(_array, index, array, index + 1, _array.Length - index);
            array[index] = item;
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is greater than <see cref="Count" />.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="items" /> is null.</exception>
        /// <remarks>
        ///     If you know the that items is <see cref="ICollection{T}" /> then chose <see cref="AddRange(ICollection{T})" />
        /// </remarks>
        [NotNull]
        public IImmutableList<T> InsertRange(int index, [NotNull] [InstantHandle] IEnumerable<T> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            // fastest route
            if (items is ICollection<T> collection) return InsertRange(index, collection);

            // fast route
            if (!items.TryGetCountStatic(out int count)) return InsertRange(index, items.ToList());
            // The index is checked before the empty-input shortcut, so a bad index throws even
            // when nothing would be inserted.
            CheckInsertIndex(index);
            if (count == 0) return this;
            int newCount = _array.Length + count;
            T[] array = new T[newCount];
            if (index != 0) Array.Copy(_array, array, index);
            // The tail shifts right by the inserted count to leave a gap that the loop below
            // fills.
            if (index != _array.Length) Array.Copy(_array, index, array, index + count, _array.Length - index);
            int j = index;
            foreach (T item in items)
            {
                array[j] = item;
                ++j;
            }

            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is greater than <see cref="Count" />.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="items" /> is null.</exception>
        [NotNull]
        public IImmutableList<T> InsertRange(int index, [NotNull] ICollection<T> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            CheckInsertIndex(index);
            if (items.Count == 0) return this;

            var array = new T[_array.Length + items.Count];
            if (index != 0) Array.Copy(_array, array, index);
            if (index != _array.Length) Array.Copy(_array, index, array, index + items.Count, _array.Length - index);
            items.CopyTo(array, index);
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is greater than <see cref="Count" />.</exception>
        [NotNull]
        public IImmutableList<T> InsertRange(int index, [NotNull] params T[] items)
        {
            return InsertRange(index, (ICollection<T>) items);
        }

        /// <summary>
        /// index may equal Count, which means appending at the end.
        /// </summary>
        private void CheckInsertIndex(int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), $"index can not be less than 0. index: {index}");
            if (index > _array.Length) throw new ArgumentOutOfRangeException(nameof(index), $"index can not be greater than Count ({_array.Length}). index: {index}");
        }

        #endregion

        #region Remove Operation

        /// <inheritdoc />
        [NotNull]
        public IImmutableList<T> Remove(T item)
        {
            int matchIndex = Array.IndexOf(_array, item);
            return matchIndex == -1 ? this : RemoveAt(matchIndex);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is equal to or greater than <see cref="Count" />.</exception>
        [NotNull]
        public IImmutableList<T> RemoveAt(int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), $"index can not be less than 0. index: {index}");
            if (index >= _array.Length) throw new ArgumentOutOfRangeException(nameof(index), $"index can not be equal to or greater than Count ({_array.Length}). index: {index}");
            // Removing the only element returns the shared Empty instance. Every path that ends
            // empty does the same, and the ReferenceEquals(this, Empty) checks in AddRange depend
            // on this.
            if (_array.Length == 1) return Empty;
            T[] array = new T[_array.Length - 1];
            if (index != 0) Array.Copy(_array, array, index);
            // array.Length is the new length here, so index equal to it means the last element was
            // removed and no tail is left. Example: Count 5, index 2. Elements 0..1 are kept, and
            // elements 3..4 go to 2..3.
            if (index != array.Length) Array.Copy(_array, index + 1, array, index, array.Length - index);
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="count" /> is less than zero.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="index" /> + <paramref name="count" /> is greater than <see cref="Count" />.</exception>
        [NotNull]
        public IImmutableList<T> RemoveRange(int index, int count)
        {
            CheckRemoveRange(index, count);
            if (count == 0) return this;
            if (_array.Length == count) return Empty;
            T[] array = new T[_array.Length - count];
            if (index != 0) Array.Copy(_array, array, index);
            // Example: Count 6, index 1, count 2 gives new length 4. Element 0 is kept, and
            // elements 3..5 go to 1..3.
            if (index != array.Length) Array.Copy(_array, index + count, array, index, array.Length - index);
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="predicate" /> is null.</exception>
        [NotNull]
        public IImmutableList<T> RemoveAll([NotNull] Func<T, bool> predicate)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            // The predicate runs exactly once per element, before any allocation. If it throws,
            // nothing is built.
            int matches = FindMatches(predicate, out bool[] array);
            if (matches == 0) return this;
            if (matches == Count) return Empty;
            T[] result = new T[Count - matches];
            int j = 0;
            for (int i = 0; i < Count; i++)
            {
                if (!array[i])
                {
                    result[j] = _array[i];
                    j++;
                }
            }

            return new ImmutableList<T>(result);
        }

        private int FindMatches([NotNull] Func<T, bool> predicate, [NotNull] out bool[] matches)
        {
            matches = new bool[Count];
            int j = 0;
            for (int i = 0; i < Count; i++)
            {
                bool match = predicate.Invoke(_array[i]);
                if (!match) continue;
                j++;
                matches[i] = true;
            }

            return j;
        }

        #endregion

        #region Replace Operation

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is equal to or greater than <see cref="Count" />.</exception>
        [NotNull]
        public IImmutableList<T> Replace(int index, T item)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), $"index can not be less than 0. index: {index}");
            if (index >= _array.Length) throw new ArgumentOutOfRangeException(nameof(index), $"index can not be greater than Count ({_array.Length}). index: {index}");
            // Only the very same reference counts as unchanged. An equal but distinct value still
            // produces a new list.
            if (ReferenceEquals(item, _array[index])) return this;
            T[] array = new T[_array.Length];
            // With a single element the only slot is overwritten below, so copying it first would
            // be wasted.
            if (array.Length != 1) Array.Copy(_array, array, array.Length);
            array[index] = item;
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="count" /> is less than zero.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="index"/> + <paramref name="count"/> is greater than <see cref="Count"/>.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="items" /> is null.</exception>
        /// <remarks>
        ///     If you know the that items is <see cref="ICollection{T}" /> then choise <see cref="ReplaceRange(int,int,ICollection{T})" />
        /// </remarks>
        [NotNull]
        public IImmutableList<T> ReplaceRange(int index, int count, [NotNull] IEnumerable<T> items)
        {
            // identity
            if (count == 0) return InsertRange(index, items);
            if (items == null) throw new ArgumentNullException(nameof(items));

            // fastest
            if (items is ICollection<T> collection) return ReplaceRange(index, count, collection);

            // fast
            if (!items.TryGetCountStatic(out int itemsCount)) return ReplaceRange(index, count, items.ToList());
            if (itemsCount == 0) return RemoveRange(index, count);
            // Range bounds are checked only here, after the empty-items case has been handed to
            // RemoveRange, which checks them itself.
            CheckRemoveRange(index, count);
            int newCount = _array.Length + itemsCount - count;
            T[] array = new T[newCount];
            if (index != 0) Array.Copy(_array, array, index);
            // The tail after the replaced range moves to follow the new items. Example: Count 5,
            // index 1, count 2, itemsCount 3 gives length 6. Element 0 is kept, elements 3..4 go
            // to 4..5, and the items fill 1..3.
            if (index + count != _array.Length) Array.Copy(_array, index + count, array, index + itemsCount, _array.Length - (index + count));
            int j = index;
            foreach (T item in items)
            {
                array[j] = item;
                j++;
            }

            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="count" /> is less than zero.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="index" /> + <paramref name="count" /> is greater than <see cref="Count" />.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="items" /> is null.</exception>
        [NotNull]
        public IImmutableList<T> ReplaceRange(int index, int count, [NotNull] ICollection<T> items)
        {
            // identity
            if (count == 0) return InsertRange(index, items);
            if (items == null) throw new ArgumentNullException(nameof(items));
            if (items.Count == 0) return RemoveRange(index, count);
            CheckRemoveRange(index, count);
            T[] array = new T[_array.Length + items.Count - count];
            if (index != 0) Array.Copy(_array, array, index);
            if (index + count != _array.Length)
                Array.Copy(_array, index + count, array, index + items.Count, _array.Length - (index + count));
            items.CopyTo(array, index);
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="index" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="count" /> is less than zero.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="index" /> + <paramref name="count" /> is greater than <see cref="Count" />.</exception>
        [NotNull]
        public IImmutableList<T> ReplaceRange(int index, int count, [NotNull] params T[] items)
        {
            return ReplaceRange(index, count, (ICollection<T>) items);
        }

        /// <summary>
        /// An empty range at the very end, with index equal to Count and count 0, passes.
        /// </summary>
        private void CheckRemoveRange(int index, int count)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), $"index can not be less than 0. index: {index}");
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count), $"count can not be less than 0. count: {count}");
            if (index > _array.Length - count)
                throw new ArgumentException(nameof(count), $"index+count can not be greater than Count ({_array.Length}). index: {index} count: {count}");
        }

        #endregion

        #region Move Operation

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="oldIndex" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="oldIndex" /> is equal to or greater than <see cref="Count" />.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="newIndex" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="newIndex" /> is equal to or greater than <see cref="Count" />.</exception>
        [NotNull]
        public IImmutableList<T> Move(int oldIndex, int newIndex)
        {
            if (oldIndex < 0) throw new ArgumentOutOfRangeException(nameof(oldIndex), $"oldIndex can not be less than 0. oldIndex: {oldIndex}");
            if (oldIndex >= _array.Length) throw new ArgumentOutOfRangeException(nameof(oldIndex), $"oldIndex can not be equal to or greater than Count ({_array.Length}). oldIndex: {oldIndex}");
            if (newIndex < 0) throw new ArgumentOutOfRangeException(nameof(newIndex), $"newIndex can not be less than 0. newIndex: {newIndex}");
            if (newIndex >= _array.Length) throw new ArgumentOutOfRangeException(nameof(newIndex), $"newIndex can not be equal to or greater than Count ({_array.Length}). newIndex: {newIndex}");
            if (oldIndex == newIndex) return this;

            var array = new T[_array.Length];
            if (oldIndex < newIndex)
            {
                if (oldIndex != 0) Array.Copy(_array, array, oldIndex);
                // Elements between the two positions shift left by one. Example: Count 5, oldIndex
                // 1, newIndex 3. Element 0 is kept, elements 2..3 go to 1..2, element 4 stays at
                // 4, and the old element 1 lands at 3.
                Array.Copy(_array, oldIndex + 1, array, oldIndex, newIndex - oldIndex);
                // When newIndex is the last index, this copies zero elements, which Array.Copy
                // accepts.
                Array.Copy(_array, newIndex + 1, array, newIndex + 1, array.Length - newIndex - 1);
            }
            else
            {
                if (newIndex != 0) Array.Copy(_array, array, newIndex);
                // Elements between the two positions shift right by one. Example: Count 5,
                // oldIndex 3, newIndex 1. Element 0 is kept, elements 1..2 go to 2..3, element 4
                // stays, and the old element 3 lands at 1.
                Array.Copy(_array, newIndex, array, newIndex + 1, oldIndex - newIndex);
                Array.Copy(_array, oldIndex + 1, array, oldIndex + 1, array.Length - oldIndex - 1);
            }

            array[newIndex] = _array[oldIndex];
            return new ImmutableList<T>(array);
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="oldIndex" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="newIndex" /> is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="count" /> is less than zero.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="oldIndex" /> + <paramref name="count" /> is greater than <see cref="Count" />.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="newIndex" /> + <paramref name="count" /> is greater than <see cref="Count" />.</exception>
        [NotNull]
        public IImmutableList<T> MoveRange(int oldIndex, int newIndex, int count)
        {
            if (oldIndex < 0) throw new ArgumentOutOfRangeException(nameof(oldIndex), $"oldIndex can not be less than 0. oldIndex: {oldIndex}");
            if (newIndex < 0) throw new ArgumentOutOfRangeException(nameof(newIndex), $"newIndex can not be less than 0. newIndex: {newIndex}");
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count), $"count can not be less than 0. count: {count}");
            if (oldIndex > _array.Length - count)
                throw new ArgumentException(nameof(count), $"oldIndex+count can not be greater than Count ({_array.Length}). oldIndex: {oldIndex} count: {count}");
            if (newIndex > _array.Length - count)
                throw new ArgumentException(nameof(count), $"newIndex+count can not be greater than Count ({_array.Length}). newIndex: {newIndex} count: {count}");
            // Bounds are checked before this shortcut, so bad indexes still throw even when
            // nothing would move.
            if (count == 0 || oldIndex == newIndex) return this;

            var array = new T[_array.Length];

            if (oldIndex < newIndex)
            {
                if (oldIndex != 0) Array.Copy(_array, array, oldIndex);
                // newIndex is where the block starts in the result. Example: Count 6, oldIndex 1,
                // newIndex 3, count 2. Element 0 is kept, elements 3..4 go to 1..2, element 5
                // stays, and the block 1..2 lands at 3..4.
                Array.Copy(_array, oldIndex + count, array, oldIndex, newIndex - oldIndex);
                Array.Copy(_array, newIndex + count, array, newIndex + count, array.Length - newIndex - count);
            }
            else
            {
                if (newIndex != 0) Array.Copy(_array, array, newIndex);
                Array.Copy(_array, newIndex, array, newIndex + count, oldIndex - newIndex);
                Array.Copy(_array, oldIndex + count, array, oldIndex + count, array.Length - oldIndex - count);
            }

            // Source and destination are different arrays, so overlapping old and new ranges need
            // no special order.
            Array.Copy(_array, oldIndex, array, newIndex, count);
            return new ImmutableList<T>(array);
        }

        #endregion

        #region Implementation of IEnumerable<T> / IEnumerable / ICollection

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>) _array).GetEnumerator();
        }

        /// <summary>
        ///     Combine list and value.
        /// </summary>
        /// <param name="list">Target list.</param>
        /// <param name="item">Item to combine.</param>
        /// <returns>A new immutable list.</returns>
        [NotNull]
        public static ImmutableList<T> operator +([NotNull] ImmutableList<T> list, T item)
        {
            // Add always builds an ImmutableList, so the cast holds.
            return (ImmutableList<T>) list.Add(item);
        }

        /// <summary>
        ///     Combine list and collection of values.
        /// </summary>
        /// <param name="list">Target list.</param>
        /// <param name="items">Items to combine.</param>
        /// <returns>A new immutable list.</returns>
        [NotNull]
        public static ImmutableList<T> operator +([NotNull] ImmutableList<T> list, [NotNull] [InstantHandle] IEnumerable<T> items)
        {
            // Every AddRange path returns this, New or a new ImmutableList, so the cast holds.
            return (ImmutableList<T>) list.AddRange(items);
        }

        /// <summary>
        ///     Remove list and value.
        /// </summary>
        /// <param name="list">Target list.</param>
        /// <param name="item">Item to remove when found.</param>
        /// <returns>A new immutable list.</returns>
        [NotNull]
        public static ImmutableList<T> operator -([NotNull] ImmutableList<T> list, T item)
        {
            // Remove returns either this or the result of RemoveAt, both ImmutableList, so the
            // cast holds.
            return (ImmutableList<T>) list.Remove(item);
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <inheritdoc />
        void ICollection.CopyTo(Array array, int index)
        {
            _array.CopyTo(array, index);
        }

        /// <inheritdoc />
        bool ICollection.IsSynchronized
        {
            [ContractAnnotation("=> false")]
            get { return false; }
        }

        /// <inheritdoc />
        object ICollection.SyncRoot
        {
            // No lock object is offered. Code that asks for SyncRoot gets NotSupportedException.
            [ContractAnnotation("=>halt")]
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}

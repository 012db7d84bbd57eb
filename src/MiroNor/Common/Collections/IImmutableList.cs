using System;
using System.Collections;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Collections
{
    /// <summary>
    ///     Immutable list of elements: every change returns a new list and leaves this one as it was.
    /// </summary>
    /// <typeparam name="T">Type of items.</typeparam>
    [PublicAPI]
    public interface IImmutableList<T> : IReadOnlyList<T>, ICollection
    {
        /// <summary>
        ///     Item at <paramref name="index" />.
        /// </summary>
        new T this[int index] { get; }

        /// <summary>
        ///     Number of items.
        /// </summary>
        new int Count { get; }

        /// <summary>
        ///     True if the list holds <paramref name="item" />.
        /// </summary>
        bool Contains(T item);

        /// <summary>
        ///     Index of the first <paramref name="item" /> from <paramref name="startIndex" />, or -1.
        /// </summary>
        int IndexOf(T item, int startIndex = 0);

        /// <summary>
        ///     Index of the first <paramref name="item" /> within <paramref name="count" /> items from <paramref name="startIndex" />, or -1.
        /// </summary>
        int IndexOf(T item, int startIndex, int count);

        /// <summary>
        ///     List of <paramref name="count" /> items from <paramref name="index" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> GetRange(int index, int count);

        /// <summary>
        ///     List with <paramref name="item" /> added at the end.
        /// </summary>
        [NotNull]
        IImmutableList<T> Add(T item);

        /// <summary>
        ///     List with <paramref name="items" /> added at the end.
        /// </summary>
        [NotNull]
        IImmutableList<T> AddRange([NotNull] [InstantHandle] IEnumerable<T> items);

        /// <summary>
        ///     List with <paramref name="items" /> added at the end.
        /// </summary>
        [NotNull]
        IImmutableList<T> AddRange([NotNull] ICollection<T> items);

        /// <summary>
        ///     List with <paramref name="items" /> added at the end.
        /// </summary>
        [NotNull]
        IImmutableList<T> AddRange([NotNull] params T[] items);

        /// <summary>
        ///     List with <paramref name="item" /> inserted at <paramref name="index" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> Insert(int index, T item);

        /// <summary>
        ///     List with <paramref name="items" /> inserted at <paramref name="index" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> InsertRange(int index, [NotNull] [InstantHandle] IEnumerable<T> items);

        /// <summary>
        ///     List with <paramref name="items" /> inserted at <paramref name="index" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> InsertRange(int index, [NotNull] ICollection<T> items);

        /// <summary>
        ///     List with <paramref name="items" /> inserted at <paramref name="index" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> InsertRange(int index, [NotNull] params T[] items);

        /// <summary>
        ///     List without the first <paramref name="item" />; this list if it is not found.
        /// </summary>
        [NotNull]
        IImmutableList<T> Remove(T item);

        /// <summary>
        ///     List without the item at <paramref name="index" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> RemoveAt(int index);

        /// <summary>
        ///     List without <paramref name="count" /> items from <paramref name="index" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> RemoveRange(int index, int count);

        /// <summary>
        ///     List without the items that match <paramref name="predicate" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> RemoveAll([NotNull] Func<T, bool> predicate);

        /// <summary>
        ///     List with the item at <paramref name="index" /> replaced by <paramref name="item" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> Replace(int index, T item);

        /// <summary>
        ///     List with <paramref name="count" /> items from <paramref name="index" /> replaced by <paramref name="items" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> ReplaceRange(int index, int count, [NotNull] IEnumerable<T> items);

        /// <summary>
        ///     List with <paramref name="count" /> items from <paramref name="index" /> replaced by <paramref name="items" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> ReplaceRange(int index, int count, [NotNull] ICollection<T> items);

        /// <summary>
        ///     List with <paramref name="count" /> items from <paramref name="index" /> replaced by <paramref name="items" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> ReplaceRange(int index, int count, [NotNull] params T[] items);

        /// <summary>
        ///     List with the item at <paramref name="oldIndex" /> moved to <paramref name="newIndex" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> Move(int oldIndex, int newIndex);

        /// <summary>
        ///     List with <paramref name="count" /> items at <paramref name="oldIndex" /> moved to <paramref name="newIndex" />.
        /// </summary>
        [NotNull]
        IImmutableList<T> MoveRange(int oldIndex, int newIndex, int count);
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using MiroNor.Common.Annotations;


namespace MiroNor.Common.Extensions
{
    /// <summary>
    /// Extension methods over sequences. Methods marked LinqTunnel return lazy sequences.
    /// Parameters marked InstantHandle are enumerated before the method returns.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        ///     Filters the specified seq.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="predicate">The predicate.</param>
        /// <value>The seq.</value>
        [NotNull]
        [LinqTunnel]
        public static IEnumerable<T> WhereNot<T>([NotNull] this IEnumerable<T> source, [NotNull] Func<T, bool> predicate)
        {
            // The arguments are checked here, outside the query, so a null argument fails at the
            // call and not at the first enumeration.
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            // Lazy: the predicate runs for each element every time the result is enumerated.
            return source.Where(elem => !predicate(elem));
        }

        /// <summary>
        ///     Filters the specified seq.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <value>The seq.</value>
        [NotNull]
        [LinqTunnel]
        public static IEnumerable<T> Values<T>([NotNull] this IEnumerable<T?> source) where T : struct
        {
            // Null elements are skipped. A null source makes Where throw ArgumentNullException.
            return source.Where(item => item.HasValue).Select(item => item.GetValueOrDefault());
        }

        /// <summary>
        /// Determines whether no element of the collection satisfies the predicate.
        /// </summary>
        /// <param name="source">Collection.</param>
        /// <param name="predicate">Condition to test</param>
        public static bool None<T>(
            [NotNull, InstantHandle] this IEnumerable<T> source,
            [NotNull, InstantHandle] Func<T, bool> predicate)
        {
            // Any stops at the first match, so the predicate may not see every element. An empty
            // source gives true.
            return !source.Any(predicate);
        }

        /// <summary>
        /// Reads at most one element. With a one-shot source, that element is gone for later
        /// readers.
        /// </summary>
        public static bool IsEmpty<T>([NotNull, InstantHandle] this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            using (var enumerator = source.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }
        /// <summary>
        /// Returns whether first begins with every element of second, in order, compared by the
        /// default equality comparer. An empty second gives true, and first may be longer than
        /// second.
        /// </summary>
        public static bool StartsWith<T>([NotNull, InstantHandle] this IEnumerable<T> first, [NotNull, InstantHandle] IEnumerable<T> second)
        {
            if (first == null)
                throw new ArgumentNullException(nameof(first));

            if (second == null)
                throw new ArgumentNullException(nameof(second));

            using (var f = first.GetEnumerator())
            {
                foreach (var item in second)
                {
                    // first ran out before second did, so it cannot start with second.
                    if (!f.MoveNext())
                        return false;

                    var firstItem = f.Current;
                    if (!EqualityComparer<T>.Default.Equals(firstItem, item))
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Like SingleOrDefault but with a chosen fallback. Empty gives defaultValue; more than one
        /// element throws InvalidOperationException. Reads at most two elements.
        /// </summary>
        public static T SingleOr<T>([NotNull, InstantHandle] this IEnumerable<T> source, T defaultValue)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    return defaultValue;

                var result = enumerator.Current;
                if (enumerator.MoveNext())
                    throw new InvalidOperationException();

                return result;
            }
        }

        /// <summary>
        /// Runs specified function on each element of the collection.
        /// </summary>
        /// <remarks>
        /// The action must not modify the collection itself.
        /// </remarks>
        public static void ForEach<T>([NotNull, InstantHandle] this IEnumerable<T> source, [NotNull, InstantHandle] Action<T> action)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// The index is zero-based and counts elements in the order they arrive.
        /// </summary>
        public static void ForEach<T>([NotNull, InstantHandle] this IEnumerable<T> source, [NotNull, InstantHandle] Action<T, int> action)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var i = 0;
            foreach (var item in source)
            {
                action(item, i);
                i++;
            }
        }

        /// <summary>
        /// Can be used to tease apart LINQ queries, allowing you to inspect results as it passes through the chain.
        /// This method is <c>lazy</c> and will not consume the input enumerator, you must iterate the return for any effect.
        /// </summary>
        /// <typeparam name="T">Type of items in the list.</typeparam>
        /// <param name="source">Items to enumerate.</param>
        /// <param name="action">Action to execute on each item.</param>
        /// <returns>Re-enumerateable copy of the input.</returns>
        [NotNull]
        [LinqTunnel]
        public static IEnumerable<T> Pipe<T>([NotNull] this IEnumerable<T> source, [NotNull] Action<T> action)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // Kept apart from the iterator so the argument checks run at the call. An iterator
            // body runs only when it is first enumerated.
            return source.PipeEnumerator(action);
        }

        [NotNull]
        [LinqTunnel]
        private static IEnumerable<T> PipeEnumerator<T>([NotNull] this IEnumerable<T> source, [NotNull] Action<T> action)
        {
            // The action runs before each element is handed on. It runs again on every enumeration
            // of the result.
            foreach (var item in source)
            {
                action(item);
                yield return item;
            }
        }

        /// <inheritdoc cref="Pipe{T}(IEnumerable{T}, Action{T})"/>
        [NotNull]
        [LinqTunnel]
        public static IEnumerable<T> Pipe<T>([NotNull] this IEnumerable<T> source, [NotNull] Action<T, int> action)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            return source.PipeEnumerator(action);
        }

        [NotNull]
        [LinqTunnel]
        private static IEnumerable<T> PipeEnumerator<T>([NotNull] this IEnumerable<T> source, [NotNull] Action<T, int> action)
        {
            // The index is incremented after the yield, so each item gets its position: 0, 1, 2,
            // and so on.
            int i = 0;
            foreach (var item in source)
            {
                action(item, i);
                yield return item;
                i++;
            }
        }

        /// <summary>
        /// Runs given IEnumerable to its end.
        /// </summary>
        public static void Consume([NotNull, InstantHandle] this System.Collections.IEnumerable enumerable)
        {
            if (enumerable == null)
                throw new ArgumentNullException(nameof(enumerable));

            // The loop only drives the enumerator; the elements are discarded.
            foreach (var _ in enumerable)
            {
            }
        }

        [NotNull]
        public static ObservableCollection<T> ToObservable<T>([NotNull, InstantHandle] this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return new ObservableCollection<T>(source);
        }

        /// <summary>
        /// Duplicates under the default comparer for T collapse into one entry.
        /// </summary>
        [NotNull]
        public static HashSet<T> ToHashSet<T>([NotNull, InstantHandle] this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return new HashSet<T>(source);
        }

        /// <summary>
        /// Gets the count without enumerating. A null or lazy source gives false with count 0.
        /// </summary>
        public static bool TryGetCountStatic<T>([CanBeNull, NoEnumeration] this IEnumerable<T> source, out int count)
        {
            // The non-generic ICollection is tried first. Any of the three interfaces gives the
            // same Count.
            if (source is ICollection collection)
            {
                count = collection.Count;
                return true;
            }

            if (source is System.Collections.Generic.ICollection<T> genCollection)
            {
                count = genCollection.Count;
                return true;
            }

            if (source is System.Collections.Generic.IReadOnlyCollection<T> readonlyCollection)
            {
                count = readonlyCollection.Count;
                return true;
            }

            count = 0;
            return false;
        }

        /// <summary>
        /// Converts a specified <paramref name="enumerable"/> to a list if it is not empty; returns nothing otherwise.
        /// </summary>
		/// <typeparam name="T">The Type of the List.</typeparam> 
        /// <param name="enumerable">Enumerable to be converted.</param> 
        /// <returns>Returns a List of specified Type <typeparamref name="T"/> if the specified <paramref name="enumerable"/> is non-empty; Nothing otherwise.</returns>
        public static Maybe<List<T>> ToListIfNotEmpty<T>([CanBeNull] this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                return Maybe<List<T>>.Nothing;

            // A collection answers emptiness from Count, so it is checked without enumerating.
            if (enumerable is System.Collections.Generic.ICollection<T> asCollection)
            {
                if (asCollection.Count == 0)
                    return Maybe<List<T>>.Nothing;

                return new List<T>(enumerable);
            }

            // The first MoveNext decides emptiness, so no list is allocated for an empty sequence.
            using (var enumerator = enumerable.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    return Maybe<List<T>>.Nothing;

                var list = new List<T> { enumerator.Current };
                while (enumerator.MoveNext())
                {
                    list.Add(enumerator.Current);
                }

                return list;
            }
        }
    }
}

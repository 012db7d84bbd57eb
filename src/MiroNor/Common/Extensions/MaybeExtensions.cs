using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Extensions
{
    public static class MaybeExtensions
    {
        /// <summary>
        /// Returns the values of the Maybes that have one, skipping the others.
        /// </summary>
        [NotNull]
        public static IEnumerable<T> Values<T>([NotNull] this IEnumerable<Maybe<T>> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Kept apart from the iterator so a null source throws at the call, not at the first
            // enumeration.
            return ValuesIterator(source);
        }

        private static IEnumerable<T> ValuesIterator<T>(IEnumerable<Maybe<T>> source)
        {
            foreach (var maybe in source)
                if (maybe.HasValue)
                    yield return maybe.Value;
        }

        /// <summary>
        /// Returns a sequence of the value of the Maybe, or an empty one if it has none.
        /// </summary>
        [NotNull]
        public static IEnumerable<T> ToEnumerable<T>(this Maybe<T> maybe)
        {
            // The empty case returns the shared Array.Empty instance. A value gives a new
            // one-element array on each call.
            return maybe.HasValue ? new[] { maybe.Value } : Array.Empty<T>();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Extensions
{
    /// <summary>
    /// Helpers for KeyValuePair and for sequences of pairs.
    /// </summary>
    public static class KeyValuePairExtensions
    {
        /// <summary>
        /// Returns a pair with the same key and the value <paramref name="selector"/> makes of the value.
        /// </summary>
        public static KeyValuePair<TKey, TResult> WithValue<TKey, TValue, TResult>(this KeyValuePair<TKey, TValue> kvp, [NotNull, InstantHandle] Func<TValue, TResult> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            return new KeyValuePair<TKey, TResult>(kvp.Key, selector(kvp.Value));
        }

        /// <summary>
        /// Formats the pair with <paramref name="format"/>, where {0} is the key and {1} the value.
        /// </summary>
        [NotNull, StringFormatMethod("format")]
        public static string Format<TKey, TValue>(this KeyValuePair<TKey, TValue> kvp, [NotNull] string format)
        {
            if (format == null)
                throw new ArgumentNullException(nameof(format));

            // string.Format is given no provider, so the key and value are formatted in the
            // current culture.
            return string.Format(format, kvp.Key, kvp.Value);
        }

        /// <summary>
        /// Copies the pairs into a new <see cref="ConcurrentDictionary{TKey,TValue}"/>.
        /// </summary>
        [NotNull]
        public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<TKey, TValue>([NotNull, InstantHandle] this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Duplicate keys in source make the constructor throw ArgumentException. A null key
            // throws ArgumentNullException.
            return new ConcurrentDictionary<TKey, TValue>(source);
        }
    }
}

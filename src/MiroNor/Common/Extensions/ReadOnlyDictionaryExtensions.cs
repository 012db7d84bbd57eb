/*
 * Copies a read-only dictionary into a new writable Dictionary, sized to the source count up
 * front, so adding to or removing from the copy leaves the source unchanged.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Extensions
{
    public static class ReadOnlyDictionaryExtensions
    {
        /// <summary>
        /// Copies the entries into a new, writable <see cref="Dictionary{TKey,TValue}"/>.
        /// </summary>
        [NotNull]
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>([NotNull] this IReadOnlyDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            // The copy uses the default key comparer, whatever comparer the source has.
            var result = new Dictionary<TKey, TValue>(dictionary.Count);
            foreach (var kvp in dictionary)
                result.Add(kvp.Key, kvp.Value);
            return result;
        }
    }
}

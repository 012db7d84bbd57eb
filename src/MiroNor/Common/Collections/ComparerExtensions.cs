using System;
using System.Collections.Generic;
using MiroNor.Collections;

namespace MiroNor.Common.Collections
{
    public static class ComparerExtensions
    {
        /// <summary>
        /// Returns a comparer that orders the other way round; reversing a reversed comparer gives back the original.
        /// </summary>
        public static IComparer<T> Reverse<T>(this IComparer<T> comparer)
        {
            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            // Unwrapping instead of wrapping again means repeated reversal never nests wrappers.
            return comparer is ReverseComparer<T> reverse ? reverse.Inner : new ReverseComparer<T>(comparer);
        }
    }
}

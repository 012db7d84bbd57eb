/*
 * Builds an ImmutableList<T> from a sequence, either by a plain call or as an extension method;
 * both forms forward to ImmutableList<T>.New.
 */
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Collections
{
    public static class ImmutableList
    {
        [NotNull]
        public static ImmutableList<T> New<T>([NotNull][InstantHandle]IEnumerable<T> source)
        {
            return ImmutableList<T>.New(source);
        }

        [NotNull]
        public static ImmutableList<T> ToImmutableList<T>([NotNull][InstantHandle] this IEnumerable<T> source)
        {
            return ImmutableList<T>.New(source);
        }
    }
}

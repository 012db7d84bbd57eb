/*
 * Null-tolerant helpers: Clone copies options through the internal copy constructor or passes null
 * through, and OrNew replaces null with fresh default options.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Http
{
    public static class RequestOptionsExtensions
    {
        [CanBeNull]
        public static RequestOptions Clone([CanBeNull] this RequestOptions @this) 
            => @this == null ? null : new RequestOptions(@this);

        [NotNull]
        public static RequestOptions OrNew([CanBeNull] this RequestOptions @this)
            => @this ?? new RequestOptions();
    }
}

using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Returns whether a value of <paramref name="type"/> is a <typeparamref name="T"/> (the same type, a subclass or an implementation).
        /// </summary>
        [Pure]
        public static bool IsA<T>([NotNull] this Type type)
        {
            // Extension methods can be called on a null receiver.
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Order matters: this asks whether type's values fit T, so
            // typeof(string).IsA<object>() is true.
            return typeof(T).IsAssignableFrom(type);
        }
    }
}

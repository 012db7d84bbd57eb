using System;
using System.Reflection;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Extensions
{
    public static class MethodInfoExtensions
    {
        /// <summary>
        /// Creates a delegate of type <typeparamref name="TDelegate"/> for a static method, or an open delegate for
        /// an instance method (its first parameter takes the instance).
        /// </summary>
        [NotNull]
        public static TDelegate Create<TDelegate>([NotNull] this MethodInfo method) where TDelegate : Delegate
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));

            // Throws ArgumentException when the method's signature does not fit TDelegate.
            return (TDelegate)method.CreateDelegate(typeof(TDelegate));
        }

        /// <summary>
        /// Creates a delegate of type <typeparamref name="TDelegate"/> for the generic method definition
        /// <paramref name="method"/> made with <paramref name="typeArguments"/>.
        /// </summary>
        [NotNull]
        public static TDelegate Create<TDelegate>([NotNull] this MethodInfo method, [NotNull] Type[] typeArguments) where TDelegate : Delegate
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));

            // typeArguments must match the method's generic parameters in number and constraints,
            // or MakeGenericMethod throws.
            return method.MakeGenericMethod(typeArguments).Create<TDelegate>();
        }
    }
}

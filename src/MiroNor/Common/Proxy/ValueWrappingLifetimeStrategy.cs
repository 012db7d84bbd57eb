/*
 * Lifetime strategy over one fixed value. CreateNew always returns that value, every failure
 * counts as valid, and Destroy and Dispose do nothing, so proxies using it never replace or tear
 * the value down.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    public sealed class ValueWrappingLifetimeStrategy<T>
        :
            ValueWrapperBase<T>,
            ILifetimeStrategy<T>
    {
        private readonly T _value;

        public ValueWrappingLifetimeStrategy(T value)
        {
            _value = value;
        }

        [NotNull]
        public override T Value => _value;

        T ILifetimeStrategy<T>.CreateNew() => _value;

        bool ILifetimeStrategy<T>.IsValid(T value, Exception exception) => true;

        void ILifetimeStrategy<T>.Destroy(T value) { }

        void IDisposable.Dispose() { }
    }
}

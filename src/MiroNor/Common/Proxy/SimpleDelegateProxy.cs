/*
 * Pass-through proxy that hands one fixed instance to every callback, never checks validity or
 * replaces it, and lets exceptions propagate unchanged. It is built either from a plain value, in
 * which case Dispose does nothing, or from a lifetime strategy, which creates the instance once
 * and destroys it on Dispose.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    public sealed class SimpleDelegateProxy<T>
        : 
            IDelegateProxy<T>
    {
        private readonly T _value;

        [CanBeNull]
        private readonly ILifetimeStrategy<T> _lifetimeStrategy;

        public SimpleDelegateProxy(T value)
        {
            _value = value;
        }
        
        public SimpleDelegateProxy([NotNull] ILifetimeStrategy<T> lifetimeStrategy)
        {
            if (lifetimeStrategy == null)
                throw new ArgumentNullException(nameof(lifetimeStrategy));
                
            // Created once in the constructor. IsValid is never consulted afterwards.
            _value             = lifetimeStrategy.CreateNew();
            
            _lifetimeStrategy  = lifetimeStrategy;
        }
        
        public T Value => _value;

        public void Do([NotNull] Action<T> action) => action(_value);

        public TResult Do<TResult>([NotNull] Func<T, TResult> func) => func(_value);

        [NotNull]
        public Task DoAsync([NotNull] Func<T, Task> action) => action(_value);

        [NotNull]
        public Task<TResult> DoAsync<TResult>([NotNull] Func<T, Task<TResult>> func) => func(_value);

        public void Dispose()
        {
            // A value passed directly has no strategy, so this proxy never destroys it.
            if (_lifetimeStrategy == null)
                return;
                
            _lifetimeStrategy.Destroy(_value);
            _lifetimeStrategy.Dispose();
        }
    }
}

/*
 * Proxy that keeps one live instance of T, created by its lifetime strategy as soon as the proxy
 * is constructed. RobustBase passes every failed call to ResetAndDestroyIfNeeded. If the strategy
 * judges the instance invalid, a new one replaces it under a lock, and the old one is destroyed
 * outside that lock.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    public static class Robust
    {
        [NotNull]
        public static Robust<T> New<T>([NotNull] ILifetimeStrategy<T> lifetimeStrategy) where T : class
            => new Robust<T>(lifetimeStrategy);
    }
    
    public sealed class Robust<T> : RobustBase<T> where T : class
    {
        [NotNull]
        private readonly ILifetimeStrategy<T> _lifetimeStrategy;
        
        [NotNull]
        private readonly object _lock = new object();
        
        private volatile T _value;
        
        public Robust([NotNull] ILifetimeStrategy<T> lifetimeStrategy)
        {
            _lifetimeStrategy  = lifetimeStrategy ?? throw new ArgumentNullException(nameof(lifetimeStrategy));
            // Created eagerly, so an exception from CreateNew surfaces from the constructor.
            _value             = lifetimeStrategy.CreateNew();
        }
        
        protected override T GetValue() => _value;

        protected override void ResetAndDestroyIfNeeded([NotNull] T value, [NotNull] Exception exception)
        {
            if (_lifetimeStrategy.IsValid(value, exception))
                return;
                
            lock (_lock)
            {
                // Only a failure on the instance that is still current replaces it. When several
                // calls fail on the same instance, one replaces and destroys it and the others
                // return.
                if (! ReferenceEquals(_value, value))
                    return;
                    
                // If CreateNew throws here, _value keeps the old instance, the old one is not
                // destroyed, and the exception leaves this method.
                _value = _lifetimeStrategy.CreateNew();
            }

            // Destroy runs after the swap and outside the lock, while other callers that already
            // read the old instance may still be using it.
            _lifetimeStrategy.Destroy(value);
        }

        public override void Dispose()
        {
            lock (_lock)
            {
                if (_value != null)
                    _lifetimeStrategy.Destroy(_value);
                    
                // After Dispose, GetValue returns null, and later Do calls pass null to their
                // callbacks.
                _value = default;
            }

            _lifetimeStrategy.Dispose();
        }
    }
}

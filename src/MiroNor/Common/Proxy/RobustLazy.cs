/*
 * Proxy like Robust, except that the instance is created on first use rather than in the
 * constructor. After an invalidating failure the slot is set to null, so the next call creates a
 * new instance. A null slot always means the instance has not been created yet.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    public static class RobustLazy
    {
        [NotNull]
        public static RobustLazy<T> New<T>([NotNull] ILifetimeStrategy<T> lifetimeStrategy) where T : class
            => new RobustLazy<T>(lifetimeStrategy);
    }
    
    public sealed class RobustLazy<T> : RobustBase<T> where T : class
    {
        [NotNull]
        private readonly ILifetimeStrategy<T> _lifetimeStrategy;

        [NotNull]
        private readonly object _lock = new object();
        
        private volatile T _value;
        
        public RobustLazy([NotNull] ILifetimeStrategy<T> lifetimeStrategy)
        {
            _lifetimeStrategy = lifetimeStrategy ?? throw new ArgumentNullException(nameof(lifetimeStrategy));
        }

        protected override T GetValue()
        {
            // Double-checked locking: the volatile read skips the lock once an instance exists,
            // and the second read inside the lock stops two threads from both creating one.
            T value = _value;
            if (value != null)
                return value;

            lock (_lock)
            {
                value = _value;
                if (value == null)
                {
                    // If CreateNew throws, _value stays null and the next call tries again. If
                    // CreateNew returns null, it is called again on every access.
                    _value = value = _lifetimeStrategy.CreateNew();
                }
            }

            return value;
        }

        protected override void ResetAndDestroyIfNeeded([NotNull] T value, [NotNull] Exception exception)
        {
            // note: before bothering with locking
            if (_lifetimeStrategy.IsValid(value, exception))
                return;
                
            lock (_lock)
            {
                if (! ReferenceEquals(_value, value))
                    return;

                // The slot is cleared rather than refilled, so the new instance is created on the
                // next use.
                _value = null;
            }

            _lifetimeStrategy.Destroy(value);
        }

        public override void Dispose()
        {
            lock (_lock)
            {
                if (_value != null)
                    _lifetimeStrategy.Destroy(_value);
                    
                // Because null means not yet created, a GetValue after Dispose would ask the
                // already disposed strategy for a new instance.
                _value = null;
            }

            _lifetimeStrategy.Dispose();
        }
    }
}

/*
 * Factory methods that wrap a value in an ILifeTimeInstance, a holder exposing Instance, an
 * IsDirty flag and Dispose. Constant and Never hold a fixed reference, with Never leaving it null.
 * Lazy defers creation to the first read, and the observable variants cache the current value and
 * re-read it after the source raises ValueChanged. Cast reinterprets another holder's value on
 * each read, and the caching variants guard creation and refresh with a private lock so concurrent
 * readers share one result.
 */
using System;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Dependencies
{
    public static class LifeTimeInstance
    {
        public static ILifeTimeInstance<TValue> Constant<TValue>(TValue value)
            where TValue : class
        {
            return new ValueWrappingLifeTimeInstance<TValue>(value);
        }

        /// <summary>
        /// Extension on the untyped holder; the returned wrapper owns it, since disposing the
        /// wrapper disposes the wrapped holder.
        /// </summary>
        public static ILifeTimeInstance<TValue> Cast<TValue>(this ILifeTimeInstance @this)
            where TValue : class
        {
            return new CastLifeTimeInstance<TValue>(@this);
        }

        public static ILifeTimeInstance<TValue> Never<TValue>()
            where TValue : class
        {
            // Uses the parameterless constructor, so Instance is always null and IsDirty false.
            return new ValueWrappingLifeTimeInstance<TValue>();
        }

        public static ILifeTimeInstance Never()
        {
            return new ValueWrappingLifeTimeInstance<object>();
        }

        public static ILifeTimeInstance<TValue> Observable<TValue>(IObservableValue<TValue> value)
            where TValue : class
        {
            return new ObservableWrappingLifeTimeInstance<TValue>(value);
        }

        public static ILifeTimeInstance<TValue> Lazy<TValue>(Func<TValue> creator) where TValue : class
        {
            return new LazyLifeTimeInstance<TValue>(creator);
        }

        /// <summary>
        /// This overload takes a creator of an observable, so the value also refreshes after each
        /// change instead of being fixed after first creation.
        /// </summary>
        public static ILifeTimeInstance<TValue> Lazy<TValue>(Func<IObservableValue<TValue>> creator)
            where TValue : class
        {
            return new LazyLifeTimeInstanceObservable<TValue>(creator);
        }

        private sealed class LazyLifeTimeInstance<TValue> : ILifeTimeInstance<TValue>
            where TValue : class
        {
            private readonly object _lock = new object();
            private readonly Func<TValue> _creator;
            private Maybe<TValue> _value;


            public LazyLifeTimeInstance(Func<TValue> creator)
            {
                _creator = creator;
            }

            public TValue Instance
            {
                get
                {
                    // Fast path without the lock once a value is stored.
                    if (_value.HasValue)
                        return _value.Value;

                    lock (_lock)
                    {
                        // Checked again under the lock so two racing first reads call the creator
                        // only once.
                        if (!_value.HasValue)
                            _value = _creator();
                    }

                    return _value.Value;
                }
            }

            bool ILifeTimeInstance.IsDirty => false;

            object ILifeTimeInstance.Instance => Instance;

            /// <summary>
            /// Nothing to release: the created value is not disposed with the holder.
            /// </summary>
            void IDisposable.Dispose()
            {
            }
        }

        private sealed class LazyLifeTimeInstanceObservable<TValue> : ILifeTimeInstance<TValue>
            where TValue : class
        {
            private readonly object _lock = new object();
            private readonly Func<IObservableValue<TValue>> _creator;
            private IObservableValue<TValue> _observable;
            private Maybe<TValue> _value;
            /// <summary>
            /// Starts true so the first read fetches a value from the observable.
            /// </summary>
            public bool IsDirty { get; private set; } = true;

            public LazyLifeTimeInstanceObservable(Func<IObservableValue<TValue>> creator)
            {
                _creator = creator;
            }

            public TValue Instance
            {
                get
                {
                    if (!IsDirty && _value.HasValue)
                        return _value.Value;

                    lock (_lock)
                    {
                        // The observable itself is created and subscribed on first read, so the
                        // creator never runs before Instance is used.
                        if (_observable == null)
                        {
                            _observable = _creator();
                            _observable.ValueChanged += OnValueChanged;
                        }

                        if (IsDirty)
                        {
                            // Stores the fresh value, then clears the flag; later reads take the
                            // fast path until the next ValueChanged.
                            _value = _observable.Value;
                            IsDirty = false;
                        }

                        return _value.Value;
                    }
                }
            }

            private void OnValueChanged(object sender, ValueChangedEventArgs e)
            {
                // Only marks the cache stale; the new value is fetched lazily on the next read.
                IsDirty = true;
            }

            public void Dispose()
            {
                // Guarded because the observable exists only after the first read; if Instance was
                // never read there is nothing to unsubscribe.
                if (_observable != null)
                    _observable.ValueChanged -= OnValueChanged;
            }

            object ILifeTimeInstance.Instance => Instance;
        }


        private sealed class ValueWrappingLifeTimeInstance<TValue>
            : ILifeTimeInstance<TValue>, ILifeTimeInstance
            where TValue : class
        {
            /// <summary>
            /// Left null when built through the parameterless constructor.
            /// </summary>
            private readonly TValue _value;

            public ValueWrappingLifeTimeInstance()
            {
            }

            public ValueWrappingLifeTimeInstance(TValue value)
            {
                _value = value;
            }

            public TValue Instance => _value;

            object ILifeTimeInstance.Instance => Instance;
            bool ILifeTimeInstance.IsDirty => false;

            public void Dispose()
            {
            }
        }

        private sealed class ObservableWrappingLifeTimeInstance<TValue> : ILifeTimeInstance<TValue>
            where TValue : class
        {
            private readonly IObservableValue<TValue> _observable;
            private readonly object _lock = new object();
            private Maybe<TValue> _value;
            public bool IsDirty { get; private set; } = true;

            public ObservableWrappingLifeTimeInstance(IObservableValue<TValue> observable)
            {
                _observable = observable;
                // Reads the value eagerly, yet IsDirty starts true, so the first Instance read
                // fetches it again.
                _value = observable.Value;
                // This subscription lasts until Dispose removes it.
                observable.ValueChanged += OnValueChanged;
            }

            private void OnValueChanged(object sender, ValueChangedEventArgs e)
            {
                IsDirty = true;
            }

            public TValue Instance
            {
                get
                {
                    if (!IsDirty && _value.HasValue)
                        return _value.Value;

                    lock (_lock)
                    {
                        if (IsDirty)
                        {
                            _value = _observable.Value;
                            IsDirty = false;
                        }

                        return _value.Value;
                    }
                }
            }

            public void Dispose()
            {
                _observable.ValueChanged -= OnValueChanged;
            }

            object ILifeTimeInstance.Instance => Instance;
        }

        private sealed class CastLifeTimeInstance<TValue> : ILifeTimeInstance<TValue> where TValue : class
        {
            private readonly ILifeTimeInstance _wrapped;

            public CastLifeTimeInstance(ILifeTimeInstance wrapped)
            {
                _wrapped = wrapped;
            }

            /// <summary>
            /// Cast on every read; a value of another type throws InvalidCastException, while null
            /// passes through.
            /// </summary>
            public TValue Instance => (TValue) _wrapped.Instance;

            object ILifeTimeInstance.Instance => Instance;
            /// <summary>
            /// Staleness is reported from the wrapped holder.
            /// </summary>
            bool ILifeTimeInstance.IsDirty => _wrapped.IsDirty;

            public void Dispose()
            {
                _wrapped.Dispose();
            }
        }
    }
}

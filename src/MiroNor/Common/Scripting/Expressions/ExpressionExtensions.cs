/*
 * Adapts a script expression to the observable-value interface by caching its last result and
 * comparing old and new values to decide whether a change event is due. An expression change
 * notification refreshes the cache and raises the event on the notifying thread, while reading
 * Value also refreshes it and, if the result differs, raises the event on a thread-pool thread. A
 * failing evaluation is replaced by the type's default value.
 */
using System;
using System.ComponentModel;
using System.Threading;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Extension property for convertions to <see cref="IObservableValue"/>. 
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Converts the expression into an <see cref="IObservableValue"/>. 
        /// </summary>
        public static IObservableValue AsObservableValue(this Expression @this)
        {
            return new ObservableExpressionValue(@this);
        }

        private class ObservableExpressionValue : IObservableValue, INotifyPropertyChanged
        {
            private readonly Expression _wrapped;
            private object _value;
            [CanBeNull]
            private readonly IValueTypeInfo _typeInfo;
            
            public ObservableExpressionValue(Expression wrapped)
            {
                // Any has no single type to take a default from, so evaluation errors for such
                // expressions fall back to null.
                _typeInfo = wrapped.ValueType != ValueTypes.Any ? ValueTypeInfo.For(wrapped.ValueType) : null;
                _wrapped = wrapped;
                // This first read passes no flag, so the cache is primed without raising an event.
                UpdateValue();
                _wrapped.ValueChanged += OnExpressionChanged;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public object Value
            {
                get
                {
                    UpdateValue(true);
                    return _value;
                }
            }

            public event EventHandler<ValueChangedEventArgs> ValueChanged;

            private void OnExpressionChanged(Expression obj)
            {
                UpdateValue(false);
            }

            private void UpdateValue(bool? raiseValueChangedOnThreadPool = null)
            {
                var prev = _value;
                try
                {
                    _value = _wrapped.Value;
                }
                catch
                {
                    // Any exception from evaluation is swallowed and replaced by the default, so
                    // observers see a default value instead of an error.
                    _value = _typeInfo?.Default;
                }

                if (raiseValueChangedOnThreadPool == null)
                {
                    // No event please
                    return;
                }

                if (Equals(prev, _value))
                {
                    return;
                }

                // It really is a change
                if (raiseValueChangedOnThreadPool == true)
                {
                    ThreadPool.QueueUserWorkItem(_ => ValueChanged?.Invoke(this, new ValueChangedEventArgs(prev, _value)));
                }
                else
                {
                    ValueChanged?.Invoke(this, new ValueChangedEventArgs(prev, _value));
                }
            }
        }
    }
}

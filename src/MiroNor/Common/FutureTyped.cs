/*
 * A future that holds a value. SetValue, reached through the constructor's callback, stores the
 * value, marks the base ready, then runs the OnValueKnown handlers with it. Value blocks until the
 * future is ready, while HasValue and TryGetValue poll or wait up to a timeout. The value sits in
 * a Wrapper<T> reference so that null means not yet set, and implicit conversions move between T
 * and the wrapper.
 */
using System;
using System.Threading;

namespace MiroNor.Common
{
    [Obsolete("use System.Threading.Tasks.Task instead")]
    public sealed class Future<T> : FutureBase, IValueWrapper<T>
    {
        private Wrapper<T> _value;

        /// <summary>
        /// Starts as an empty, non-null delegate so subscribers can combine onto it. Null means the
        /// handlers have already run or the future was created ready.
        /// </summary>
        private Action<T> _onValueKnown = a => { };

        public Future(T value)
            : base(true)
        {
            _value = value;
            _onValueKnown = null;
        }

        public Future(out Action<T> callback)
            : base(false)
        {
            callback = SetValue;
        }

        private void SetValue(T value)
        {
            if (IsReady)
                return;

            // Only the first store lands, because the wrapper is swapped in only while the field
            // is still null.
            Interlocked.CompareExchange(ref _value, value, default(Wrapper<T>));
            SetIsReady();
            var onValueKnown = Interlocked.Exchange(ref _onValueKnown, null);
            if (onValueKnown != null) onValueKnown((T)_value);
        }

        public event Action<T> OnValueKnown
        {
            add
            {
                if (value == null) return;

                for (var onValueKnown = _onValueKnown; onValueKnown != null; onValueKnown = _onValueKnown)
                {
                    if (Volatile.CompareReplace(ref _onValueKnown, onValueKnown + value, onValueKnown))
                        return;
                }

                // A handler added after the handlers have run is called at once with the stored
                // value.
                value(_value);
            }
            remove
            {
                if (value == null) return;

                for (var onValueKnown = _onValueKnown; onValueKnown != null; onValueKnown = _onValueKnown)
                {
                    if (Volatile.CompareReplace(ref _onValueKnown, onValueKnown - value, onValueKnown))
                        return;
                }
            }
        }

        public bool HasValue { get { return Wait(TimeSpan.Zero); } }

        public T Value
        {
            get
            {
                Wait();
                return _value;
            }
        }

        public bool TryGetValue(out T value)
        {
            return TryGetValue(TimeSpan.Zero, out value);
        }

        public bool TryGetValue(TimeSpan timeout, out T value)
        {
            if (Wait(timeout))
            {
                value = _value;
                return true;
            }
            value = default(T);
            return false;
        }

        object IValueWrapper.Value { get { return Value; } }
    }
}

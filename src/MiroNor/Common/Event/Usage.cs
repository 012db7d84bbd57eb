/*
 * Wraps a value together with a cleanup callback that runs when the wrapper is disposed. The
 * callback field also serves as the disposed flag. While it is non-null the value is readable, and
 * Dispose atomically clears it so the callback runs at most once.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace MiroNor.Common.Event
{
    public sealed class Usage<T> : IValueWrapper<T>, IDisposable
    {
        private readonly T _value;
        private Action<T> _cleanup;

        public Usage(T value, Action<T> cleanup)
        {
            if (cleanup == null)
                throw new ArgumentNullException(nameof(cleanup));
            _value = value;
            _cleanup = cleanup;
        }

        public T Value
        {
            get
            {
                if (!IsUsable)
                    throw ObjectDisposedException();
                return _value;
            }
        }

        object IValueWrapper.Value => Value;

        public bool IsUsable => Volatile.Read(ref _cleanup) != null;

        [CLSCompliant(false)]
        public static implicit operator T(Usage<T> usage) => usage.Value;

        public void Dispose()
        {
            Action<T> action;
            // Interlocked.Exchange hands the callback to exactly one caller, so a concurrent or
            // repeated Dispose gets null and throws.
            if ((action = Interlocked.Exchange(ref _cleanup, null)) == null)
                throw ObjectDisposedException();
            // Once the callback has been taken, finalization is no longer needed.
            GC.SuppressFinalize(this);
            action(_value);
        }

        private Exception ObjectDisposedException()
        {
            return new ObjectDisposedException("The usage has already been disposed.");
        }

        ~Usage()
        {
            // During process shutdown or domain unload the finalizer skips both tracing and
            // cleanup.
            if (Environment.HasShutdownStarted)
                return;
            if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                return;
            Trace.TraceError("A Usage<{0}> was not disposed.", typeof (T));
            Dispose();
        }
    }
}

/*
 * The producer side of a Future<TValue>. Assigning Value passes the value to the future's setter,
 * and consumers get the future through the Future property or an implicit conversion. Once the
 * future is ready, SetValue ignores further assignments.
 */
using System;

namespace MiroNor.Common
{
    [Obsolete("use System.Threading.Tasks.TaskCompletionSource instead")]
    public sealed class FutureCompletionSource<TValue>
    {
        private readonly Future<TValue> _future;
        private readonly Action<TValue> _setValue;

        public FutureCompletionSource()
        {
            _future = new Future<TValue>(out _setValue);
        }

        public TValue Value
        {
            [System.Diagnostics.DebuggerStepThrough]
            set { _setValue(value); }
        }

        public Future<TValue> Future
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _future; }
        }

        public static implicit operator Future<TValue>(FutureCompletionSource<TValue> fcs)
        {
            return fcs == null ? null : fcs.Future;
        }
    }
}

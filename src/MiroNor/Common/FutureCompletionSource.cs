/*
 * The producer-side handle for a Future. Signal fires the future's ready callback, and its
 * overloads take any single argument or an EventHandler-style pair, so it can be attached to
 * events directly. The IFuture members pass through to the inner future. An implicit conversion
 * hands out that future, or null for a null source.
 */
using System;

namespace MiroNor.Common
{
    [Obsolete("use System.Threading.Tasks.TaskCompletionSource instead")]
    public sealed class FutureCompletionSource : IFuture
    {
        private readonly Future _future;
        private readonly Action _callback;

        public FutureCompletionSource()
        {
            _future = new Future(out _callback);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public void Signal()
        {
            _callback();
        }

        public void Signal<T>(T ignored)
        {
            Signal();
        }

        public void Signal(object ignoredSource, EventArgs ignoredArgs)
        {
            Signal();
        }

        public Future Future
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _future; }
        }

        public static implicit operator Future(FutureCompletionSource fcs)
        {
            return fcs == null ? null : fcs.Future;
        }

        event Action IFuture.OnReady
        {
            add { _future.OnReady += value; }
            remove { _future.OnReady -= value; }
        }

        bool IFuture.IsReady { get { return _future.IsReady; } }
        bool IFuture.Wait() { return _future.Wait(); }
        bool IFuture.Wait(TimeSpan timeout) { return _future.Wait(timeout); }
    }
}

/*
 * Holds the readiness state for futures: a ManualResetEvent for blocking waits and a multicast
 * Action for OnReady handlers. Both fields become null once the future is ready. SetIsReady swaps
 * each field out atomically, sets the event, then runs the handlers it collected, so they run once
 * in total.
 */
using System;
using System.Threading;

namespace MiroNor.Common
{
    [Obsolete("use System.Threading.Tasks.Task instead")]
    public abstract class FutureBase : IFuture
    {
        private ManualResetEvent _isReady;
        private Action _onReady;

        protected FutureBase(bool isReady)
        {
            // A future that starts ready allocates neither field, so Wait and OnReady treat the
            // nulls as already ready.
            _isReady = isReady ? null : new ManualResetEvent(false);
            _onReady = isReady ? null : new Action(() => { });
        }

        protected void SetIsReady()
        {
            // The exchange lets one caller win; later calls find null and do nothing.
            var readyEvent = Interlocked.Exchange(ref _isReady, null);
            if (readyEvent != null) readyEvent.Set();

            var onReady = Interlocked.Exchange(ref _onReady, null);
            if (onReady != null) onReady();
        }

        public event Action OnReady
        {
            add
            {
                if (value == null) return;

                // Compare-and-swap retry. If another thread changed the handler list, reread it
                // and combine again; a null list means the future is ready.
                for (var onReady = _onReady; onReady != null; onReady = _onReady)
                {
                    if (Volatile.CompareReplace(ref _onReady, onReady + value, onReady))
                        return;
                }

                // A handler added after readiness runs right away on the subscribing thread.
                value();
            }
            remove
            {
                if (value == null) return;

                for (var onReady = _onReady; onReady != null; onReady = _onReady)
                {
                    if (Volatile.CompareReplace(ref _onReady, onReady - value, onReady))
                        return;
                }
            }
        }

        public bool IsReady { get { return Wait(TimeSpan.Zero); } }

        public bool Wait()
        {
            return Wait(TimeSpanTimeout.Infinite);
        }

        public bool Wait(TimeSpan timeout)
        {
            var isReady = Volatile.Read(ref _isReady);
            return isReady == null || isReady.WaitOne(timeout);
        }
    }
}

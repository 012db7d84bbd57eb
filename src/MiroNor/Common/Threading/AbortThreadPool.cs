/*
 * Wraps another IThreadPool so that a particular action can be cancelled before it starts or
 * aborted while it runs. Each action delegate is mapped, in a weak table keyed by the delegate, to
 * a CancellationTokenSource. Enqueue and TryDoNow skip actions that are already cancelled and
 * otherwise hand the inner pool a wrapper built by PrepareForAbort. Abort cancels the source: a
 * wrapper that has not started yet then returns early, and a running one has its thread aborted
 * through a registered callback. Abort must receive the same delegate instance that was queued.
 */
namespace MiroNor.Common.Threading
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;

    public class AbortThreadPool : IThreadPool
    {
        private readonly IThreadPool _inner;

        /// <summary>
        /// Keys are compared by reference and held weakly, so an entry lasts only while the
        /// delegate itself is still referenced.
        /// </summary>
        private readonly ConditionalWeakTable<Action, CancellationTokenSource> _actionCancellations =
            new ConditionalWeakTable<Action, CancellationTokenSource>();

        public AbortThreadPool(IThreadPool innerThreadPool)
        {
            _inner = innerThreadPool ?? throw new ArgumentNullException(nameof(innerThreadPool));
        }

        public void Enqueue(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            // The source stays cancelled for as long as the delegate lives, so a cancelled action
            // is never queued again through this pool.
            if (GetCancellationSource(action).IsCancellationRequested) return;

            _inner.Enqueue(PrepareForAbort(action));
        }

        public bool TryDoNow(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            return !GetCancellationSource(action).IsCancellationRequested
                   && _inner.TryDoNow(PrepareForAbort(action));
        }

        public void Abort(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            try
            {
                // Cancel runs registered callbacks, including Abortable.Abort, on this thread.
                // Their exceptions arrive wrapped in an AggregateException, and the first inner
                // exception is rethrown.
                GetCancellationSource(action).Cancel();
            }
            catch (AggregateException exception)
            {
                // ReSharper disable once PossibleNullReferenceException
                throw exception.Flatten().InnerException;
            }
        }

        private CancellationTokenSource GetCancellationSource(Action action)
        {
            // The source is created on first lookup, so even a cancellation check registers the
            // action in the table.
            return _actionCancellations.GetValue(action, _ => new CancellationTokenSource());
        }

        private Action PrepareForAbort(Action action)
        {
            return () =>
            {
                // Checked again when the wrapper starts, because Abort may have run between
                // queueing and starting.
                var cancellationToken = GetCancellationSource(action).Token;

                if (cancellationToken.IsCancellationRequested) return;

                try
                {
                    using (var abortable = new Abortable())
                    {
                        // If cancellation happened after the check above, Register runs the
                        // callback at once, and the abort is raised before the action begins.
                        using (cancellationToken.Register(abortable.Abort))
                        {
                            action();
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Cancels the pending abort, so only the action ends and the inner pool's
                    // worker thread keeps running.
                    Thread.ResetAbort();
                }
            };
        }

        /// <summary>
        /// Ties an abort request to the thread that created it, which is the thread running the
        /// action.
        /// </summary>
        private sealed class Abortable : IDisposable
        {
            private Thread _thread = Thread.CurrentThread;

            private ManualResetEvent _aborting;

            /// <summary>
            /// The signal is published before the thread is aborted and set afterwards, so Dispose
            /// can wait until an abort already under way has finished.
            /// </summary>
            public void Abort()
            {
                var signal = new ManualResetEvent(false);

                Volatile.Write(ref _aborting, signal);

                // A null thread means Dispose has already run and the action is over, so nothing
                // is aborted.
                Volatile.Read(ref _thread)?.Abort();

                signal.Set();

                Volatile.Write(ref _aborting, null);
            }

            public void Dispose()
            {
                // Disallow future aborting
                Volatile.Write(ref _thread, null);

                // Wait for aborting to complete if any
                Volatile.Read(ref _aborting)?.WaitOne();
            }
        }
    }
}

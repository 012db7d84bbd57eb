/*
 * Turns synchronous actions into tasks. Each action is queued on a Pipeline, which a QuotaTaskPool
 * created with a quota of one consumes, and the action completes a TaskCompletionSource. A context
 * either owns the pipeline and a background thread, or holds a parent and forwards every MakeAsync
 * call to it, so a chain of contexts shares the root's queue. Results, errors and cancellations
 * are all set through the background thread's Run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Extensions;
using MiroNor.Common.Threading;

namespace MiroNor.Common.SQLite.Async
{
    abstract class SQLiteSyncContext
    {
        private const int MaxTaskQuota = 1;

        private readonly SQLiteSyncContext _parentContext;
        private readonly IBackgroundThread _backgroundThread;
        private readonly Pipeline<Action> _pipeline;

        protected SQLiteSyncContext([NotNull] IBackgroundThread backgroundThread)
        {
            _backgroundThread = backgroundThread ?? throw new ArgumentNullException(nameof(backgroundThread));

            _pipeline = new Pipeline<Action>();
            // If the action throws, the pool is given a faulted task, so the exception does not
            // escape the consumer.
            _pipeline.Consume(new QuotaTaskPool(MaxTaskQuota), action =>
            {
                try
                {
                    action();
                    return Task.CompletedTask;
                }
                catch (Exception error)
                {
                    return Task.FromException(error);
                }
            });
        }

        /// <summary>
        /// A child context has no pipeline or background thread of its own. Both stay null and are
        /// not used, because MakeAsync forwards to the parent first.
        /// </summary>
        protected SQLiteSyncContext([NotNull] SQLiteSyncContext parentContext) => _parentContext = parentContext ?? throw new ArgumentNullException(nameof(parentContext));

        /// <summary>
        /// Wraps the action so it fits the Func overload, completing with a throwaway true value.
        /// </summary>
        protected Task MakeAsync(Action action, CancellationToken token) => MakeAsync(() =>
        {
            action();
            return true;
        }, token);

        protected Task<T> MakeAsync<T>(Func<T> action, CancellationToken token)
        {
            if (_parentContext != null)
                return _parentContext.MakeAsync(action, token);

            var tcs = TcsEx<T>.Asynchronous;
            // Cancelling the token cancels the task even while its action is still waiting in the
            // queue.
            token.Register(() => _backgroundThread.Run(() => tcs.TrySetCanceled()));

            _pipeline.Add(() =>
            {
                try
                {
                    // Example: the token is cancelled while earlier actions are still queued. The
                    // registration has already cancelled the task, and this check skips the action
                    // so the database is not touched.
                    if (token.IsCancellationRequested)
                        return;

                    var result = action();

                    // If cancellation has already completed the task, TrySetResult leaves it
                    // cancelled and the result is discarded.
                    _backgroundThread.Run(() => tcs.TrySetResult(result));
                }
                catch (Exception e)
                {
                    _backgroundThread.Run(() => tcs.TrySetException(e));
                }
            });

            return tcs.Task;
        }
    }
}

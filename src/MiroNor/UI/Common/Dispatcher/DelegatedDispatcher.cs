/*
 * An IDispatcher built from one delegate that receives a token-aware work item and a
 * CancellationToken. Every overload wraps its action into a Func<CancellationToken, Task> and
 * passes it, with the caller's token, to that delegate. Scheduling and cancellation are therefore
 * decided by the delegate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.UI.Common.Dispatcher
{
    public sealed class DelegatedDispatcher : IDispatcher
    {
        private readonly Func<Func<CancellationToken, Task>, CancellationToken, Task> _invokeAsync;

        public DelegatedDispatcher(Func<Func<CancellationToken, Task>, CancellationToken, Task> invokeAsync)
        {
            _invokeAsync = invokeAsync;
        }

        public async Task InvokeAsync(Action action, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _invokeAsync.Invoke(
                                      ct =>
                                      {
                                          action();
                                          return Task.CompletedTask;
                                      },
                                      cancellationToken );
        }

        public async Task InvokeAsync(Func<Task> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Delegates to the token-aware overload, but the wrapped action itself never receives
            // the token.
            await InvokeAsync(
                              ct => action(),
                              cancellationToken );
        }

        public async Task InvokeAsync(Func<CancellationToken, Task> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _invokeAsync.Invoke(
                                      action,
                                      cancellationToken );
        }

        public async Task<TOut> InvokeAsync<TOut>(Func<Task<TOut>> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await InvokeAsync<TOut>(
                                          ct => action(),
                                          cancellationToken );
        }

        public async Task<TOut> InvokeAsync<TOut>(Func<CancellationToken, Task<TOut>> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            TOut ret = default(TOut);

            // The result is captured in ret by the closure. If the delegate completes without
            // running the work item, default(TOut) is returned.
            await _invokeAsync.Invoke(
                                      async ct => { ret = await action( ct ); },
                                      cancellationToken );
            return ret;
        }
    }
}

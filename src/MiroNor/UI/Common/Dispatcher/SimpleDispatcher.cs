/*
 * An IDispatcher that runs work in place rather than handing it to another scheduler. The Action
 * overload runs synchronously. The others first await Task.Yield, so the action starts after the
 * caller has the task, on the current SynchronizationContext or the thread pool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.UI.Common.Dispatcher
{
    public class SimpleDispatcher : IDispatcher
    {
        public Task InvokeAsync(Action action, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Runs before returning, so an exception reaches the caller directly instead of
            // through the task.
            action();
            return Task.CompletedTask;
        }

        public async Task InvokeAsync(Func<Task> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            await Task.Yield();
            await action();
        }

        public async Task InvokeAsync(Func<CancellationToken, Task> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            await Task.Yield();
            // The token is only passed on to the action and is not checked here.
            await action( cancellationToken );
        }

        public async Task<TOut> InvokeAsync<TOut>(Func<Task<TOut>> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            await Task.Yield();
            return await action();
        }

        public async Task<TOut> InvokeAsync<TOut>(Func<CancellationToken, Task<TOut>> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            await Task.Yield();
            return await action( cancellationToken );
        }
    }
}

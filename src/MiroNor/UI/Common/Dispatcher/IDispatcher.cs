/*
 * Queues delegates for running through a dispatcher and returns a task for each call. Each
 * overload takes an optional token; default(CancellationToken) is CancellationToken.None.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.UI.Common.Dispatcher
{
    public interface IDispatcher
    {
        Task InvokeAsync(Action action, CancellationToken cancellationToken = default(CancellationToken));
        Task InvokeAsync(Func<Task> action, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// With this overload and the generic one below, the delegate receives a CancellationToken,
        /// so the work itself can check for cancellation.
        /// </summary>
        Task InvokeAsync(Func<CancellationToken, Task> action,
                         CancellationToken cancellationToken = default(CancellationToken));

        Task<TOut> InvokeAsync<TOut>(Func<Task<TOut>> action, CancellationToken cancellationToken = default(CancellationToken));

        Task<TOut> InvokeAsync<TOut>(Func<CancellationToken, Task<TOut>> action,
                                     CancellationToken cancellationToken = default(CancellationToken));
    }
}

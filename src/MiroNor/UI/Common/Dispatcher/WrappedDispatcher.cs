/*
 * An IDispatcher that forwards each InvokeAsync overload, with its action and token, to the
 * Instance held by its SingleWrappedInstance base. Tasks are returned as they come, without
 * awaiting, so results, cancellation and exceptions are those of the wrapped dispatcher.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Utils;

namespace MiroNor.UI.Common.Dispatcher
{
    public sealed class WrappedDispatcher : SingleWrappedInstance<IDispatcher>, IDispatcher
    {
        public Task InvokeAsync(Action action, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Instance.InvokeAsync( action, cancellationToken );
        }

        public Task InvokeAsync(Func<Task> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Instance.InvokeAsync( action, cancellationToken );
        }

        public Task InvokeAsync(Func<CancellationToken, Task> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Instance.InvokeAsync( action, cancellationToken );
        }

        public Task<TOut> InvokeAsync<TOut>(Func<Task<TOut>> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            // TOut is inferred from the action, so the matching generic overload is chosen on
            // Instance.
            return Instance.InvokeAsync( action, cancellationToken );
        }

        public Task<TOut> InvokeAsync<TOut>(Func<CancellationToken, Task<TOut>> action, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Instance.InvokeAsync( action, cancellationToken );
        }
    }
}

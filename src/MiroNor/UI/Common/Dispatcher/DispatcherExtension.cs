/*
 * Continuations that run on an IDispatcher after a task ends. Each overload attaches a
 * ContinueWith whose async body hands the continuation to dispatcher.InvokeAsync. Unwrap then
 * flattens the resulting Task<Task>, so the returned task completes only when the dispatched
 * continuation has finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.UI.Common.Dispatcher
{
    public static class DispatcherExtension
    {
        public static Task OnDispatcherContinueWith<TResult>( this Task<TResult> @this, Action continuationFunction, IDispatcher dispatcher, CancellationToken cancellationToken = default(CancellationToken) )
        {
            // ContinueWith runs this whatever the antecedent's outcome, including faulted or
            // cancelled. The Action form does not see the antecedent, while the other forms
            // receive it as tr.
            return @this.ContinueWith( async tr => await dispatcher.InvokeAsync( continuationFunction, cancellationToken ), cancellationToken ).Unwrap();
        }

        public static Task<TNewResult> OnDispatcherContinueWith<TResult, TNewResult>( this Task<TResult> @this, Func<Task<TResult>, Task<TNewResult>> continuationFunction, IDispatcher dispatcher, CancellationToken cancellationToken = default(CancellationToken) )
        {
            // A lambda returning Task<TNewResult> binds to InvokeAsync<TOut>, so the dispatched
            // result flows through to the returned task.
            return @this.ContinueWith( async tr => await dispatcher.InvokeAsync( () => continuationFunction( tr ), cancellationToken ), cancellationToken ).Unwrap();
        }

        public static Task OnDispatcherContinueWith<TResult>( this Task<TResult> @this, Func<Task<TResult>, Task> continuationAction, IDispatcher dispatcher, CancellationToken cancellationToken = default(CancellationToken) )
        {
            return @this.ContinueWith( async tr => await dispatcher.InvokeAsync( () => continuationAction( tr ), cancellationToken ), cancellationToken ).Unwrap();
        }

        /// <summary>
        /// If the token is cancelled before the antecedent finishes, the continuation does not run
        /// and the returned task ends cancelled.
        /// </summary>
        public static Task OnDispatcherContinueWith( this Task @this, Func<Task, Task> continuationAction, IDispatcher dispatcher, CancellationToken cancellationToken = default(CancellationToken) )
        {
            return @this.ContinueWith( async tr => await dispatcher.InvokeAsync( () => continuationAction( tr ), cancellationToken ), cancellationToken ).Unwrap();
        }

        public static Task<TNewResult> OnDispatcherContinueWith<TNewResult>( this Task @this, Func<Task, Task<TNewResult>> continuationFunction, IDispatcher dispatcher, CancellationToken cancellationToken = default(CancellationToken) )
        {
            return @this.ContinueWith( async tr => await dispatcher.InvokeAsync( () => continuationFunction( tr ), cancellationToken ), cancellationToken ).Unwrap();
        }
    }
}

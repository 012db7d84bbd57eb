/*
 * Per-type cache of shared tasks, built once per T in the static constructor: one pending forever,
 * one holding default(T), one cancelled. There is also a faulted-task factory whose continuations
 * run asynchronously.
 */
using MiroNor.Common.Annotations;
using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Extensions
{
    public static class TaskEx<T>
    {
        [NotNull]
        public static readonly Task<T> Cancelled;

        [NotNull]
        public static readonly Task<T> Never;

        [NotNull]
        public static readonly Task<T> Null;

        static TaskEx()
        {
            // The source is never set, so its task stays pending forever.
            Never = new TaskCompletionSource<T>().Task;
            Null = Task.FromResult(default(T));
            var tcs = new TaskCompletionSource<T>();
            tcs.SetCanceled();
            Cancelled = tcs.Task;
        }

        [NotNull]
        public static Task<T> FromException([NotNull] Exception exception)
        {
            var tcs = TcsEx<T>.Asynchronous;
            tcs.SetException(exception);
            return tcs.Task;
        }
    }
}

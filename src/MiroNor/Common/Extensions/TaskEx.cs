/*
 * Extension helpers for Task. They provide shared ready-made tasks, a timed wait that reports
 * whether a task finished, synchronous work wrapped as a task, and exception unwrapping. LINQ
 * Select/SelectMany overloads let query syntax chain tasks and sequences. Each overload awaits its
 * source with ConfigureAwait(false) and starts concurrent work through the private WhenAll helper,
 * which keeps results in input order. Faulted tasks come from TcsEx<T>.Asynchronous, and tasks and
 * cancellation tokens can be converted either way.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Timing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Extensions
{
    public static class TaskEx
    {
        #region Completed Task Extensions

        /// <summary>
        /// Typed as Task but holds a completed Task&lt;int&gt;. This one instance is returned by
        /// RunSync and AsTask.
        /// </summary>
        [NotNull]
        public static readonly Task Completed = Task.FromResult(0);

        /// <summary>
        /// Same instance as TaskEx&lt;object&gt;.Cancelled, so every caller shares one
        /// already-cancelled task; Never below likewise shares a task that never completes.
        /// </summary>
        [NotNull]
        public static readonly Task Cancelled = TaskEx<object>.Cancelled;

        [NotNull]
        public static readonly Task Never = TaskEx<object>.Never;

        /// <summary>
        /// Cached Boolean results; WaitAsync returns True for an already-completed task instead of
        /// allocating.
        /// </summary>
        [NotNull]
        public static readonly Task<bool> False = Task.FromResult(false);

        [NotNull]
        public static readonly Task<bool> True = Task.FromResult(true);

        [NotNull]
        public static readonly Task<string> StringNull = Task.FromResult((string)null);

        [NotNull]
        public static readonly Task<Stream> StreamNull = Task.FromResult((Stream)null);

        [NotNull]
        public static readonly Task<int> Zero = Task.FromResult(0);

        #endregion


        #region Timeout

        #region ContinueWith

        /// <summary>
        /// Completes with true once task finishes in any state, including faulted or cancelled, and
        /// with false if the timeout elapses first; the task's own exception is never rethrown. The
        /// continuation and the timer callback both use TrySetResult, so whichever fires first wins
        /// and the other is ignored.
        /// </summary>
        [NotNull]
        public static Task<bool> WaitAsync([NotNull] this Task task, TimeSpan timeout, [CanBeNull] IClock clock = null)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));
            // Negative spans are rejected except the Infinite sentinel, which creates no timer,
            // leaving the result to the task alone.
            if (timeout < TimeSpan.Zero && timeout != TimeSpanTimeout.Infinite)
                throw new ArgumentOutOfRangeException(nameof(timeout), "timeout should either be non-negative or Infinite.");
            if (task.IsCompleted) return True;
            if (clock == null) clock = Clock.Default;

            var tcs = new TaskCompletionSource<bool>();

            // this will cause memory leak if task never returns.
            task.ContinueWith(_ => tcs.TrySetResult(true), TaskContinuationOptions.ExecuteSynchronously);

            if (timeout != TimeSpanTimeout.Infinite)
            {
                // The timer is disposed when tcs completes by either path, so a task that finishes
                // first also stops its pending timer.
                var timer = clock.CreateTimer(() => tcs.TrySetResult(false), timeout);
                tcs.Task.ContinueWith(_ => timer.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            }

            return tcs.Task;
        }

        #endregion

        #region Wait

        /// <summary>
        /// Converts the span to whole milliseconds by truncation (1.9 ms becomes 1). It accepts -1,
        /// which Task.Wait treats as infinite, and values up to int.MaxValue. Returns false on
        /// timeout; a cancelled token makes Task.Wait throw OperationCanceledException.
        /// </summary>
        public static bool Wait([NotNull] this Task task, TimeSpan timeout, CancellationToken cancellationToken)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));
            long totalMilliseconds = (long)timeout.TotalMilliseconds;
            if (totalMilliseconds < -1 || totalMilliseconds > int.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(timeout));
            return task.Wait((int)totalMilliseconds, cancellationToken);
        }

        #endregion

        #endregion


        #region RunSync

        /// <summary>
        /// Runs action inline on the calling thread and reports the outcome as a task instead of
        /// throwing. Success gives Completed, and TaskCanceledException gives Cancelled. Any other
        /// exception, a plain OperationCanceledException included, gives a faulted task.
        /// </summary>
        [NotNull]
        public static Task RunSync([NotNull, InstantHandle] Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            try
            {
                action();
                return Completed;
            }
            catch (TaskCanceledException)
            {
                return Cancelled;
            }
            catch (Exception exception)
            {
                return FromException(exception);
            }
        }

        /// <summary>
        /// The cancelled result here is a new task on each call, not a shared instance.
        /// </summary>
        [NotNull]
        public static Task<T> RunSync<T>([NotNull, InstantHandle] Func<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            try
            {
                return Task.FromResult(func());
            }
            catch (TaskCanceledException)
            {
                var tcs = new TaskCompletionSource<T>();
                tcs.SetCanceled();
                return tcs.Task;
            }
            catch (Exception exception)
            {
                return FromException<T>(exception);
            }
        }

        #endregion


        #region FromException

        /// <summary>
        ///     Return null if no exception.
        /// </summary>
        [CanBeNull]
        public static Exception FirstOrDefaultException([NotNull] this Task task)
        {
            // Follows InnerException through nested AggregateExceptions until a non-aggregate one
            // is reached. For example, Aggregate(Aggregate(IOException)) yields the IOException.
            // Only the first inner exception at each level is followed.
            if (task == null) throw new ArgumentNullException(nameof(task));

            var aggregateException = task.Exception;
            Exception exception = null;
            while (aggregateException != null)
            {
                exception = aggregateException.InnerException;
                aggregateException = exception as AggregateException;
            }

            return exception;
        }

        /// <summary>
        /// The source comes from TcsEx&lt;T&gt;.Asynchronous, so continuations on the faulted task
        /// run asynchronously. A null exception makes SetException throw ArgumentNullException.
        /// </summary>
        [NotNull]
        public static Task<T> FromException<T>([NotNull] Exception exception)
        {
            var tcs = TcsEx<T>.Asynchronous;
            tcs.SetException(exception);
            return tcs.Task;
        }

        [NotNull]
        public static Task FromException([NotNull] Exception exception) =>
            FromException<object>(exception);

        #endregion


        #region SelectMany

        #region Task

        /// <summary>
        /// These overloads let query syntax such as from a in taskA from b in f(a) select g(a, b)
        /// compile against tasks. Selectors run without the captured context, and a fault or
        /// cancellation of any awaited task propagates to the result.
        /// </summary>
        [NotNull]
        public static async Task<TResult> Select<T, TResult>([NotNull] this Task<T> source, [NotNull] Func<T, TResult> selector)
        {
            var t = await source.ConfigureAwait(false);
            return selector(t);
        }

        [NotNull]
        public static async Task<TResult> Select<T, TResult>([NotNull] this Task<T> source, [NotNull] Func<T, Task<TResult>> selector)
        {
            var t = await source.ConfigureAwait(false);
            return await selector(t).ConfigureAwait(false);
        }

        /// <summary>
        /// Sequential: tempSelector runs only after source completes, and resultSelector only after
        /// its task completes.
        /// </summary>
        [NotNull]
        public static async Task<TResult> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<T> source,
            [NotNull] Func<T, Task<TTemp>> tempSelector,
            [NotNull] Func<T, TTemp, TResult> resultSelector)
        {
            var s = await source.ConfigureAwait(false);
            var temp = await tempSelector(s).ConfigureAwait(false);
            return resultSelector(s, temp);
        }

        [NotNull]
        public static async Task<TResult> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<T> source,
            [NotNull] Func<T, Task<TTemp>> tempSelector,
            [NotNull] Func<T, TTemp, Task<TResult>> resultSelector)
        {
            var s = await source.ConfigureAwait(false);
            var temp = await tempSelector(s).ConfigureAwait(false);
            return await resultSelector(s, temp).ConfigureAwait(false);
        }

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<T> source,
            [NotNull] Func<T, Task<IEnumerable<TTemp>>> tempSelector,
            [NotNull] Func<T, TTemp, TResult> resultSelector)
        {
            var s = await source.ConfigureAwait(false);
            // The projection is deferred, so resultSelector runs only when the caller enumerates
            // the result, and again on each enumeration.
            return (await tempSelector(s).ConfigureAwait(false)).Select(t => resultSelector(s, t));
        }

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<T> source,
            [NotNull] Func<T, IEnumerable<TTemp>> tempSelector,
            [NotNull] Func<T, TTemp, TResult> resultSelector)
        {
            var s = await source.ConfigureAwait(false);
            return tempSelector(s).Select(t => resultSelector(s, t));
        }

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<T> source,
            [NotNull] Func<T, Task<IEnumerable<TTemp>>> tempSelector,
            [NotNull] Func<T, TTemp, Task<TResult>> resultSelector)
        {
            var s = await source.ConfigureAwait(false);
            // Task.WhenAll enumerates the Select, which starts every resultSelector task, so they
            // run concurrently. Items [a, b] give [r(a), r(b)] even if r(b) finishes first.
            return await WhenAll(
                (await tempSelector(s).ConfigureAwait(false)).Select(
                    t => resultSelector(s, t)));
        }

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<T> source,
            [NotNull] Func<T, IEnumerable<TTemp>> tempSelector,
            [NotNull] Func<T, TTemp, Task<TResult>> resultSelector)
        {
            var s = await source.ConfigureAwait(false);
            return await WhenAll(tempSelector(s).Select(t => resultSelector(s, t)));
        }

        #endregion


        #region Task<IEnumerable<T>>

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<IEnumerable<T>> source,
            [NotNull] Func<T, Task<TTemp>> tempSelector,
            [NotNull] Func<T, TTemp, TResult> resultSelector)
        {
            var result = await source.ConfigureAwait(false);
            // tempSelector starts for every element at once. Each continuation reads temp.Result
            // only after its task has finished, so it does not block.
            return await WhenAll(result.Select(
                s => tempSelector(s).ContinueWith(
                    temp => resultSelector(s, temp.Result),
                    TaskContinuationOptions.ExecuteSynchronously)));
        }

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<IEnumerable<T>> source,
            [NotNull] Func<T, Task<TTemp>> tempSelector,
            [NotNull] Func<T, TTemp, Task<TResult>> resultSelector)
        {
            var result = await source.ConfigureAwait(false);
            // Uses the Task Select overload above that awaits a Task-returning selector, so each
            // element becomes one chained task; all of them are awaited together.
            return await WhenAll(result.Select(
                s => tempSelector(s).Select(
                    temp => resultSelector(s, temp))));
        }

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<IEnumerable<T>> source,
            [NotNull] Func<T, Task<IEnumerable<TTemp>>> tempSelector,
            [NotNull] Func<T, TTemp, TResult> resultSelector)
        {
            var result = await source.ConfigureAwait(false);
            // Per-element arrays are concatenated in source order, but the inner projections stay
            // deferred until the result is enumerated.
            return (await WhenAll(result.Select(
                    s => tempSelector(s).Select(
                        temp => temp.Select(
                            t => resultSelector(s, t))))))
                .SelectMany(c => c).AsEnumerable();
        }

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<IEnumerable<T>> source,
            [NotNull] Func<T, IEnumerable<TTemp>> tempSelector,
            [NotNull] Func<T, TTemp, TResult> resultSelector)
        {
            var result = await source.ConfigureAwait(false);
            return result.SelectMany(tempSelector, resultSelector);
        }

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<IEnumerable<T>> source,
            [NotNull] Func<T, Task<IEnumerable<TTemp>>> tempSelector,
            [NotNull] Func<T, TTemp, Task<TResult>> resultSelector)
        {
            var result = await source.ConfigureAwait(false);
            // Elements are processed together, and within each element all resultSelector tasks
            // run together. The TResult[][] is flattened in source order, then inner order.
            return (await WhenAll(result.Select(
                    s => tempSelector(s).Select(
                        temp => Task.WhenAll(temp.Select(
                            t => resultSelector(s, t)))))))
                .SelectMany(c => c);
        }

        [NotNull]
        public static async Task<IEnumerable<TResult>> SelectMany<T, TTemp, TResult>(
            [NotNull] this Task<IEnumerable<T>> source,
            [NotNull] Func<T, IEnumerable<TTemp>> tempSelector,
            [NotNull] Func<T, TTemp, Task<TResult>> resultSelector)
        {
            var result = await source.ConfigureAwait(false);
            // All (element, item) pairs are flattened first, then every resultSelector task is
            // started and awaited as one batch.
            return await WhenAll(result.SelectMany(
                s => tempSelector(s).Select(
                    t => resultSelector(s, t))));
        }

        #endregion


        #region WhenAll

        /// <summary>
        /// Context capture is off so overloads can await this directly; an empty sequence yields an
        /// empty array.
        /// </summary>
        private static ConfiguredTaskAwaitable<T[]> WhenAll<T>([NotNull] IEnumerable<Task<T>> tasks) => Task.WhenAll(tasks).ConfigureAwait(false);

        #endregion

        #endregion


        #region TaskCompletionSource<T>

        /// <summary>
        /// Lets code await a TaskCompletionSource itself rather than its Task property.
        /// </summary>
        public static TaskAwaiter<T> GetAwaiter<T>([NotNull] this TaskCompletionSource<T> tcs) => tcs.Task.GetAwaiter();

        public static ConfiguredTaskAwaitable<T> ConfigureAwait<T>([NotNull] this TaskCompletionSource<T> tcs, bool continueOnCapturedContext) =>
            tcs.Task.ConfigureAwait(continueOnCapturedContext);

        #endregion


        #region AsCancellationToken

        /// <summary>
        /// The token is cancelled once task finishes in any state, and an already-completed task
        /// gives an already-cancelled token. Passing CancellationToken.None keeps the continuation
        /// from ever being skipped.
        /// </summary>
        public static CancellationToken AsCancellationToken([NotNull] this Task task)
        {
            if (task.IsCompleted) return new CancellationToken(true);

            var cts = new CancellationTokenSource();

            // ReSharper disable once MethodSupportsCancellation
            task.ContinueWith(_ => cts.Cancel(), CancellationToken.None);

            return cts.Token;
        }

        #endregion


        #region AsTask

        /// <summary>
        /// The task completes successfully, not as cancelled, when the token is cancelled. An
        /// already-cancelled token gives Completed, and a token that can never cancel gives Never;
        /// neither case registers a callback.
        /// </summary>
        public static Task AsTask(this CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return Completed;
            if (!cancellationToken.CanBeCanceled) return Never;
            var tcs = new TaskCompletionSource<object>();
            cancellationToken.Register(() => tcs.SetResult(null));
            return tcs.Task;
        }

        #endregion
    }
}

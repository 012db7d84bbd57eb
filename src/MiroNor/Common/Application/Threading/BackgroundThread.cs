/*
 * Runs actions and functions off the caller's thread and returns a task for their completion or
 * result. All four Run overloads wrap their delegate as a Func<Task<T>>, with void variants
 * yielding a dummy true, and funnel into DoInBackground. By default that hands the work to
 * Task.Run, and subclasses can override it to schedule the work differently.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Application.Threading
{
    public class BackgroundThread : IBackgroundThread
    {
        public Task Run([NotNull] Action action)
        {
            // The bool result exists only to fit DoInBackground's signature; callers see a plain
            // Task.
            return DoInBackground(() =>
            {
                action();
                return Task.FromResult(true);
            });
        }

        public Task Run([NotNull] Func<Task> func)
        {
            return DoInBackground(async () =>
            {
                await func();
                return true;
            });
        }

        public Task<T> Run<T>([NotNull] Func<T> func)
        {
            return DoInBackground(() => Task.FromResult(func()));
        }

        public Task<T> Run<T>([NotNull] Func<Task<T>> func)
        {
            return DoInBackground(func);
        }

        /// <summary>
        /// Override point that every Run overload goes through; the default uses Task.Run, so
        /// exceptions thrown by the work surface through the returned task.
        /// </summary>
        protected virtual Task<T> DoInBackground<T>([NotNull] Func<Task<T>> func)
        {
            return Task.Run(func);
        }
    }
}

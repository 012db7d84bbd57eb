/*
 * Base for proxies that run caller code against an instance supplied by GetValue. Each Do reads
 * the instance once, runs the callback, reports any failure to ResetAndDestroyIfNeeded together
 * with that same instance, and rethrows. The async variants report two kinds of failure:
 * exceptions thrown while starting the task, and tasks that later fault, which are reported
 * through a continuation. They return the original task unchanged.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Proxy
{
    public abstract class RobustBase<T> : IDelegateProxy<T> where T : class
    {
        protected abstract T GetValue();
        
        protected abstract void ResetAndDestroyIfNeeded([NotNull] T value, [NotNull] Exception exception);
        
        public abstract void Dispose();

        public void Do([NotNull] Action<T> action)
        {
            // The instance is read once, so the failure report names the exact instance the
            // callback used, even if another thread has swapped it meanwhile.
            T value = GetValue();
            try
            {
                action(value);
            }
            catch (Exception exception)
            {
                ResetAndDestroyIfNeeded(value, exception);
                
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
        }

        public TResult Do<TResult>([NotNull] Func<T, TResult> func)
        {
            T value = GetValue();
            try
            {
                return func(value);
            }
            catch (Exception exception)
            {
                ResetAndDestroyIfNeeded(value, exception);
                
                throw;
            }
        }

        [NotNull]
        public Task DoAsync([NotNull] Func<T, Task> action)
        {
            T value = GetValue();
            try
            {
                var task = action(value);
                // The caller still gets the original task and observes its fault. Reporting
                // happens in the background.
                ResetAndDestroyOnError(task, value);
                return task;
            }
            catch (Exception exception)
            {
                // Catches exceptions thrown synchronously before a task is returned.
                ResetAndDestroyIfNeeded(value, exception);
                
                throw;
            }
        }

        [NotNull]
        public Task<TResult> DoAsync<TResult>([NotNull] Func<T, Task<TResult>> func)
        {
            T value = GetValue();
            try
            {
                var task = func(value);
                ResetAndDestroyOnError(task, value);
                return task;
            }
            catch (Exception exception)
            {
                ResetAndDestroyIfNeeded(value, exception);

                throw;
            }
        }

        private void ResetAndDestroyOnError([NotNull] Task task, T value)
        {
            // OnlyOnFaulted means cancelled or successful tasks trigger nothing. t.Exception is
            // the AggregateException that wraps the fault. Exceptions from the continuation itself
            // are not observed by the caller.
            task.ContinueWith(t => ResetAndDestroyIfNeeded(value, t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}

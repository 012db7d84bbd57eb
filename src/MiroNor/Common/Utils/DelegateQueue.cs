using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Utils
{
    /// <summary>
    /// Runs delegates one at a time in the order they were queued; an asynchronous delegate holds the queue
    /// until its task completes. When the queue is idle a delegate starts at once on the calling thread.
    /// A failing delegate fails only its own task. A delegate queued from within the running one (its own flow, e.g. a
    /// call it awaits) runs at once: waiting for its turn would never end.
    /// </summary>
    public sealed class DelegateQueue
    {
        private readonly SemaphoreSlim _turn = new SemaphoreSlim(1, 1);
        private readonly AsyncLocal<object> _flow = new AsyncLocal<object>();
        private object _running;

        /// <summary>Queues <paramref name="action"/>; the task completes when it has run.</summary>
        [NotNull]
        public Task DoAsync([NotNull] Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            return DoAsync(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>Queues <paramref name="func"/>; the task completes with its result.</summary>
        [NotNull]
        public Task<T> DoAsync<T>([NotNull] Func<T> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            return DoAsync(() => Task.FromResult(func()));
        }

        /// <summary>Queues <paramref name="func"/>; the next delegate starts when the task it returns has completed.</summary>
        [NotNull]
        public Task DoAsync([NotNull] Func<Task> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            return DoAsync(async () =>
            {
                await func().ConfigureAwait(false);
                return true;
            });
        }

        /// <summary>Queues <paramref name="func"/>; the next delegate starts when the task it returns has completed.</summary>
        [NotNull]
        public async Task<T> DoAsync<T>([NotNull] Func<Task<T>> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            if (_flow.Value != null && _flow.Value == Volatile.Read(ref _running))
                return await func().ConfigureAwait(false);

            await _turn.WaitAsync().ConfigureAwait(false);
            _flow.Value = _running = new object();
            try
            {
                return await func().ConfigureAwait(false);
            }
            finally
            {
                _running = null;
                _turn.Release();
            }
        }
    }
}

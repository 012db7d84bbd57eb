/*
 * A test helper that records calls. Every Set overload bumps a call counter and sets a
 * manual-reset event, so tests can read how often it ran or wait, blocking or asynchronously, for
 * the first call. The overloads fit plain, single-argument and EventHandler-style delegates, so it
 * can be attached to events directly. Reset clears both the event and the count.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Test
{
    public sealed class MethodCalled : IDisposable
    {
        private readonly ManualResetEvent _isSet = new ManualResetEvent(false);

        private int _times;

        public int TimesSet { get { return Volatile.Read(ref _times); } }

        public bool IsSet { get { return TimesSet != 0; } }

        public void Set()
        {
            Interlocked.Increment(ref _times);
            _isSet.Set();
        }

        public void Set<T>(T ignoredArg)
        {
            Set();
        }

        public void Set(object ignoredSource, EventArgs ignoredArgs)
        {
            Set();
        }

        public void Reset()
        {
            _isSet.Reset();
            Interlocked.Exchange(ref _times, 0);
        }

        public bool WaitOne()
        {
            return _isSet.WaitOne();
        }

        [Obsolete("Use WaitOne(TimeSpan) instead.")]
        public bool WaitOne(int millisecondsTimeout)
        {
            return WaitOne(TimeSpan.FromMilliseconds(millisecondsTimeout));
        }

        public bool WaitOne(TimeSpan timeout)
        {
            return _isSet.WaitOne(timeout);
        }

        public Task<bool> WaitAsync()
        {
            return WaitAsync(System.Threading.Timeout.InfiniteTimeSpan);
        }

        public Task<bool> WaitAsync(TimeSpan timeout)
        {
            // If a call was already seen, the result is complete at once. Otherwise the pool
            // watches the event once and completes the task with false on timeout.
            if (IsSet) return TaskEx.True;
            var tcs = new TaskCompletionSource<bool>();
            var reg = ThreadPool.RegisterWaitForSingleObject(_isSet, (state, timedOut) =>
            {
                ((TaskCompletionSource<bool>)state).TrySetResult(!timedOut);
            }, tcs, timeout, true);

            // The wait registration is released when the task finishes, on the default scheduler.
            tcs.Task.ContinueWith((_, state) => ((RegisteredWaitHandle)state).Unregister(null), reg, TaskScheduler.Default);
            return tcs.Task;
        }

        public static implicit operator int(MethodCalled mc)
        {
            return mc.TimesSet;
        }

        public static implicit operator bool(MethodCalled mc)
        {
            return mc.IsSet;
        }

        public void Dispose()
        {
            _isSet.Dispose();
        }
    }
}

/*
 * Tests the thread pools. SimpleThreadPool runs work on another thread and refuses it after
 * Dispose. A quota pool from Limit caps how many items run at once, Prioritize runs waiting work
 * highest priority first, and QuotaTaskPool starts queued task functions one slot at a time. It
 * frees a slot whether the task succeeds, faults or its function throws. Gates hold work in place
 * so the tests can see what is running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Test;
using MiroNor.Common.Threading;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class ThreadPoolTests
    {
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Spins until the condition holds and fails the test after Bound.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, Bound));
        }

        [Fact]
        public void SimpleThreadPoolRunsOnAnotherThreadAndRefusesWorkOnceDisposed()
        {
            var pool = new SimpleThreadPool();
            var ran = new TaskCompletionSource<int>();

            pool.Enqueue(() => ran.SetResult(Environment.CurrentManagedThreadId));

            Assert.True(ran.Task.Wait(Bound));
            Assert.NotEqual(Environment.CurrentManagedThreadId, ran.Task.Result);
            pool.Dispose();
            Assert.Throws<ObjectDisposedException>(() => pool.Enqueue(() => { }));
        }

        [Fact]
        public void QuotaThreadPoolRunsAtMostItsQuotaAtOnce()
        {
            var pool = SystemThreadPool.Instance.Limit(2);
            var gate = new ManualResetEventSlim();
            int running = 0, maxRunning = 0, done = 0;

            for (var i = 0; i < 6; i++)
            {
                pool.Enqueue(() =>
                {
                    var now = Interlocked.Increment(ref running);
                    InterlockedMax(ref maxRunning, now);
                    // Every item blocks here, so the pool can run only as many as its quota before
                    // the gate opens.
                    gate.Wait(Bound);
                    Interlocked.Decrement(ref running);
                    Interlocked.Increment(ref done);
                });
            }

            WaitUntil(() => Volatile.Read(ref running) == 2);
            // With both slots busy, TryDoNow refuses to run the item at once.
            Assert.False(pool.TryDoNow(() => { }));
            gate.Set();
            WaitUntil(() => Volatile.Read(ref done) == 6);
            Assert.Equal(2, maxRunning);
            WaitUntil(() => pool.Outstanding == 0);
        }

        /// <summary>
        /// Raises target to value if that is larger, retrying when another thread changes target
        /// between the read and the compare-exchange.
        /// </summary>
        private static void InterlockedMax(ref int target, int value)
        {
            int current;
            while ((current = Volatile.Read(ref target)) < value
                   && Interlocked.CompareExchange(ref target, value, current) != current)
            {
            }
        }

        [Fact]
        public void PriorityThreadPoolRunsTheHighestWaitingPriorityFirst()
        {
            var pool = SystemThreadPool.Instance.Limit(1).Prioritize();
            var gate = new ManualResetEventSlim();
            var order = new ConcurrentQueue<int>();

            // Priority 0 occupies the single slot, so the next three must wait and are then picked
            // by priority, not by order of arrival.
            pool.Enqueue(() => gate.Wait(Bound), 0);
            foreach (var priority in new[] { 1, 5, 3 })
            {
                pool.Enqueue(() => order.Enqueue(priority), priority);
            }

            gate.Set();
            WaitUntil(() => order.Count == 3);
            Assert.Equal(new[] { 5, 3, 1 }, order);
        }

        [Fact]
        public void QuotaTaskPoolStartsQueuedTasksOneSlotAtATime()
        {
            using var pool = new QuotaTaskPool(1, new TestClock());
            var first = new TaskCompletionSource<int>();
            var second = new TaskCompletionSource<int>();
            var started = new List<int>();

            var firstResult = pool.Queue(() =>
            {
                started.Add(1);
                return first.Task;
            });
            var secondResult = pool.Queue(() =>
            {
                started.Add(2);
                return second.Task;
            });

            // With a quota of 1, the second function is not called until the first task ends, and
            // it waits in the backlog meanwhile.
            Assert.Equal(new[] { 1 }, started);
            Assert.Equal(1, pool.Backlog);

            // A faulted task frees its slot as well, so the second one starts.
            first.SetException(new IOException());
            WaitUntil(() => started.Count == 2);
            var fault = Assert.Throws<AggregateException>(() => firstResult.Wait(Bound));
            Assert.IsType<IOException>(fault.GetBaseException());
            second.SetResult(42);
            Assert.True(secondResult.Wait(Bound));
            Assert.Equal(42, secondResult.Result);
            WaitUntil(() => pool.Active == 0);
        }

        [Fact]
        public void QuotaTaskPoolFreesTheSlotOfATaskFunctionThatThrows()
        {
            using var pool = new QuotaTaskPool(1, new TestClock());

            // The function throws before returning a task, and the exception comes back through
            // the returned task.
            var thrown = pool.Queue(new Func<Task<int>>(() => throw new IOException()));

            Assert.IsType<IOException>(Assert.Throws<AggregateException>(() => thrown.Wait(Bound)).GetBaseException());
            // The slot was freed, so a new function runs.
            Assert.True(pool.Queue(() => Task.FromResult(42)).Wait(Bound));
        }
    }
}

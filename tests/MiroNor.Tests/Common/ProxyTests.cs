/*
 * Tests the proxy helpers that run a delegate against a held value. Retry repeats failing calls up
 * to a count or a span of test-clock time, filtered by exception type. Robust and RobustLazy
 * replace a value after a failing call and use the LifetimeStrategy to create and dispose of
 * values. FailingTimes and Connection record how often delegates ran and which values were made
 * and disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiroNor.Common.Proxy;
using MiroNor.Common.Test;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class ProxyTests
    {
        private sealed class Connection : IDisposable
        {
            private static int _next;
            /// <summary>
            /// Each new Connection takes the next number from the shared counter, so the test can
            /// tell instances apart.
            /// </summary>
            public readonly int Id = ++_next;
            public bool IsDisposed;
            public void Dispose() => IsDisposed = true;
        }

        /// <summary>
        /// Returns a delegate that throws for its first failures calls and then returns the call
        /// count; with failures 2, the third call returns 3.
        /// </summary>
        private static Func<object, int> FailingTimes(int failures, Func<Exception> exception, List<int> calls)
        {
            return _ =>
            {
                calls.Add(calls.Count);
                if (calls.Count <= failures)
                    throw exception();
                return calls.Count;
            };
        }

        [Fact]
        public void RetryRepeatsAFailingDelegateAndGivesUpOnADisallowedException()
        {
            var proxy = DelegateProxy.For(new object()).Retry().ForAtLeast(3).ButOnlyFor<IOException>();

            var calls = new List<int>();
            // Two IOExceptions fit within the three allowed retries, so the third call's result
            // comes back.
            Assert.Equal(3, proxy.Do(FailingTimes(2, () => new IOException(), calls)));

            calls.Clear();
            Assert.Throws<InvalidOperationException>(() => proxy.Do(FailingTimes(2, () => new InvalidOperationException(), calls)));
            // InvalidOperationException is not an IOException, so it escapes after the first call
            // without a retry.
            Assert.Single(calls);
        }

        [Fact]
        public void RetryStopsWhenTheCountIsUsedUp()
        {
            var proxy = DelegateProxy.For(new object()).Retry().ForAtLeast(2);
            var calls = new List<int>();

            Assert.Throws<IOException>(() => proxy.Do(FailingTimes(10, () => new IOException(), calls)));
            Assert.Equal(3, calls.Count); // 1 call + 2 retries
        }

        [Fact]
        public void RetryForATimeSpanStopsOnceTheClockPassesIt()
        {
            var clock = new TestClock();
            var proxy = DelegateProxy.For(new object()).Retry().ForAtLeast(TimeSpan.FromSeconds(10), clock).ButNotFor<ArgumentException>();
            var calls = 0;

            // The delegate itself moves the test clock, so no real time passes while retrying.
            Assert.Throws<IOException>(() => proxy.Do(_ =>
            {
                calls++;
                clock.JumpForward(TimeSpan.FromSeconds(4));
                throw new IOException();
            }));
            Assert.Equal(3, calls); // fails at +4, +8 (retried), +12 (past the 10 s)

            calls = 0;
            Assert.Throws<ArgumentException>(() => proxy.Do(_ =>
            {
                calls++;
                throw new ArgumentException();
            }));
            // ButNotFor excludes ArgumentException, so it is thrown at once.
            Assert.Equal(1, calls);
        }

        [Fact]
        public void RobustReplacesAndDisposesAValueThatFailedAndRetryUsesTheNewOne()
        {
            var created = new List<Connection>();
            var robust = Robust.New(LifetimeStrategy.Disposable(() =>
            {
                var connection = new Connection();
                created.Add(connection);
                return connection;
            }, (connection, exception) => exception is TimeoutException));
            var retrying = robust.Retry().ForAtLeast(1);

            var usedId = retrying.Do(connection =>
            {
                if (connection == created[0])
                    throw new IOException();
                return connection.Id;
            });

            // The IOException marked the first connection unusable, so it was disposed and the
            // retry got a second one.
            Assert.Equal(2, created.Count);
            Assert.Equal(created[1].Id, usedId);
            Assert.True(created[0].IsDisposed);

            Assert.Throws<TimeoutException>(() => robust.Do(c => throw new TimeoutException())); // valid: kept
            Assert.Equal(2, created.Count);
            robust.Dispose();
            // Disposing Robust disposes the value it still holds.
            Assert.True(created[1].IsDisposed);
        }

        [Fact]
        public void RobustLazyCreatesOnFirstUseAndAgainAfterAFailure()
        {
            var created = 0;
            var destroyed = new List<object>();
            var lazy = RobustLazy.New(LifetimeStrategy.New(() =>
            {
                created++;
                return new object();
            }, destroyed.Add));
            // Nothing is created until the first Do.
            Assert.Equal(0, created);

            var first = lazy.Do(value => value);
            Assert.Same(first, lazy.Do(value => value));
            Assert.Throws<IOException>(() => lazy.Do(value => throw new IOException()));
            // The failing call handed its value to the destroy action.
            Assert.Equal(new[] { first }, destroyed);
            Assert.Equal(1, created);

            Assert.NotSame(first, lazy.Do(value => value));
            Assert.Equal(2, created);
        }

        [Fact]
        public void ValueLifetimeKeepsItsValueAfterAFailure()
        {
            var value = new object();
            var robust = Robust.New(LifetimeStrategy.Value(value));

            Assert.Throws<IOException>(() => robust.Do(v => throw new IOException()));

            Assert.Same(value, robust.Do(v => v));
        }
    }
}

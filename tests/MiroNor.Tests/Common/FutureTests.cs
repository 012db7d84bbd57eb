/*
 * Tests the Future combinators. Func computes its result only once every argument future has a
 * value. All becomes ready, and signals its handlers exactly once, when each combined future is
 * ready.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class FutureTests
    {
        [Fact]
        public void FuncRunsOnceAllItsArgumentsAreKnown()
        {
            var left = Future.New<int>(out Action<int> setLeft);
            var right = new FutureCompletionSource<int>();
            var sum = Future.Func(left, right.Future, (a, b) => a + b).Synchronously();
            var known = new List<int>();
            sum.OnValueKnown += known.Add;

            setLeft(2);
            // Only one argument is known, so the sum has no value yet.
            Assert.False(sum.IsReady);
            Assert.False(sum.TryGetValue(out _));

            right.Value = 40;
            Assert.True(sum.IsReady);
            Assert.Equal(42, sum.Value);
            Assert.Equal(new[] { 42 }, known);

            setLeft(7); // a future is set once
            Assert.Equal(2, left.Value);
        }

        [Fact]
        public void AllIsReadyWhenEveryFutureIsReady()
        {
            var a = new FutureCompletionSource();
            var b = new FutureCompletionSource();
            // Future.Ready is already ready, so only a and b hold All back.
            var all = Future.All(a, b, Future.Ready);
            var signalled = 0;
            all.OnReady += () => signalled++;

            a.Signal();
            // A zero timeout polls without blocking, and b is still pending.
            Assert.False(all.Wait(TimeSpan.Zero));
            b.Signal();

            Assert.True(all.IsReady);
            Assert.Equal(1, signalled);
            all.OnReady += () => signalled++; // a late handler runs at once
            Assert.Equal(2, signalled);
        }
    }
}

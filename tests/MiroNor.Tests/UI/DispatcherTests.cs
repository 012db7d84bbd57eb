/*
 * Checks three dispatchers through their InvokeAsync overloads: one that runs work directly, one
 * that routes every call through a supplied delegate, and one that forwards to an inner dispatcher
 * assigned once. Each test builds its own dispatcher, so no state is shared between them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.UI.Common.Dispatcher;
using Xunit;

namespace MiroNor.Tests.UI
{
    public class DispatcherTests
    {
        [Fact]
        public async Task SimpleDispatcherRunsActionsAndReturnsResults()
        {
            var dispatcher = new SimpleDispatcher();
            var ran = false;

            var run = dispatcher.InvokeAsync(() => { ran = true; });
            Assert.True(ran); // an action runs before InvokeAsync returns
            await run;
            // The token comes from a live CancellationTokenSource, so CanBeCanceled is true. The
            // work returns 7 only if the dispatcher hands it a cancelable token, and returns 0 if
            // it gets CancellationToken.None.
            Assert.Equal(7, await dispatcher.InvokeAsync(ct => Task.FromResult(ct.CanBeCanceled ? 7 : 0), new CancellationTokenSource().Token));
        }

        [Fact]
        public async Task DelegatedDispatcherSendsEveryCallThroughItsDelegate()
        {
            var calls = 0;
            var token = new CancellationTokenSource().Token;
            // The delegate ignores the ct it receives, passes its own token to the action and
            // counts calls. Both the action overload and the func overload must reach it, which
            // gives 2.
            var dispatcher = new DelegatedDispatcher((action, ct) => { calls++; return action(token); });
            CancellationToken seen = default;

            await dispatcher.InvokeAsync(() => { });
            var result = await dispatcher.InvokeAsync(ct => { seen = ct; return Task.FromResult("done"); });

            Assert.Equal(("done", 2), (result, calls));
            Assert.Equal(token, seen); // the delegate decides the token the work gets
        }

        [Fact]
        public async Task WrappedDispatcherForwardsToTheOneInstanceSetOnce()
        {
            var wrapped = new WrappedDispatcher();
            // Before Instance is set, InvokeAsync is expected to fail with
            // InvalidOperationException rather than run the work.
            await Assert.ThrowsAsync<InvalidOperationException>(() => wrapped.InvokeAsync(() => { }));

            var inner = new SimpleDispatcher();
            wrapped.Instance = inner;
            wrapped.Instance = inner; // the same again is fine
            Assert.Equal(3, await wrapped.InvokeAsync(() => Task.FromResult(3)));
            // Assigning a different dispatcher once one is set throws synchronously from the
            // setter.
            Assert.Throws<InvalidOperationException>(() => wrapped.Instance = new SimpleDispatcher());
        }
    }
}

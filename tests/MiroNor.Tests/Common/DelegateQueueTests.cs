/*
 * Checks that DelegateQueue runs queued delegates strictly one after another. It waits for an
 * async delegate's task to finish before starting the next, and a delegate's exception lands only
 * on its own task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MiroNor.Common.Utils;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class DelegateQueueTests
    {
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        [Fact]
        public void DelegatesRunOneAtATimeInQueueOrder()
        {
            var queue = new DelegateQueue();
            // Continuations run asynchronously so that SetResult does not resume the first
            // delegate inline on the test thread.
            var gate = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var ran = new List<string>();

            var first = queue.DoAsync(async () =>
            {
                ran.Add("first started");
                await gate.Task;
                ran.Add("first done");
            });
            var failing = queue.DoAsync((Action)(() => throw new IOException()));
            var second = queue.DoAsync(() =>
            {
                ran.Add("second");
                return 2;
            });

            // Only the first delegate has run, because the queue holds the rest while its task is
            // pending.
            Assert.Equal(new[] { "first started" }, ran);
            gate.SetResult(true);

            Assert.True(second.Wait(Bound));
            Assert.Equal(2, second.Result);
            Assert.True(first.IsCompletedSuccessfully);
            Assert.IsType<IOException>(failing.Exception?.GetBaseException());
            Assert.Equal(new[] { "first started", "first done", "second" }, ran);
        }
    }
}

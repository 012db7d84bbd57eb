/*
 * Tests Pipeline as a producer-consumer queue. Take hands out items in the order added, and
 * CompleteAdding ends consumers that are waiting, whether blocked in Take or pending in TakeAsync.
 * Adding afterwards is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class PipelineTests
    {
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        [Fact]
        public void ConsumerTakesAllItemsInOrderAndStopsWhenAddingCompletes()
        {
            var pipeline = new Pipeline<int>();
            var taken = new List<int>();
            var consumer = Task.Run(() =>
            {
                // Take returns false once adding is complete and the pipeline is empty, which ends
                // this loop.
                while (pipeline.Take(out var item))
                    lock (taken) taken.Add(item);
            });
            var producer = Task.Run(() =>
            {
                for (var i = 0; i < 200; i++)
                    pipeline.Add(i);
            });

            Assert.True(producer.Wait(Bound));
            // All 200 items must be taken before adding completes, so the consumer can only end by
            // waking from an empty wait.
            Assert.True(SpinWait.SpinUntil(() => { lock (taken) return taken.Count == 200; }, Bound));
            Thread.Sleep(50); // let the consumer block on the empty pipeline
            pipeline.CompleteAdding();

            Assert.True(consumer.Wait(Bound), "a waiting consumer must end when adding completes");
            Assert.Equal(Enumerable.Range(0, 200), taken);
            Assert.Throws<InvalidOperationException>(() => pipeline.Add(1));
        }

        [Fact]
        public void TakeAsyncWaitsForTheNextItemAndIsCancelledOnCompletion()
        {
            var pipeline = new Pipeline<string>();
            var first = pipeline.TakeAsync();
            // Nothing has been added, so the task stays pending.
            Assert.False(first.IsCompleted);

            pipeline.Add("a");
            Assert.True(first.Wait(Bound));
            Assert.Equal("a", first.Result);

            var second = pipeline.TakeAsync();
            pipeline.CompleteAdding();
            // CompleteAdding cancels a pending TakeAsync, and Wait reports that as an
            // AggregateException.
            Assert.Throws<AggregateException>(() => second.Wait(Bound));
            Assert.True(second.IsCanceled);
            Assert.False(pipeline.TryTake(out _));
        }
    }
}

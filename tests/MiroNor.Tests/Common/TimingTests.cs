/*
 * Checks the clocks and timers using TestClock and a tick source advanced by hand, so most tests
 * need no real waiting. ManualTickSource raises TicksChanged on each Advance. The timer tests
 * expect a TickSourceClock built on it to fire due timers within that call, so every assertion
 * after an Advance sees the result at once. The tests cover firing, one-shot elapsing, disposal
 * and infinite due times, 32-bit tick wrap-around, frequency scaling and drift correction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MiroNor.Common.Test;
using MiroNor.Common.Timing;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class TimingTests
    {
        /// <summary>
        /// Upper limit for waits on real threads; the hand-driven tests need none.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        /// <summary>A tick source the test advances by hand (1 ms per tick).</summary>
        private sealed class ManualTickSource : ITickSource
        {
            public TimeSpan TickDuration => TimeSpan.FromMilliseconds(1);
            public uint Frequency => 1000;
            public uint Ticks { get; private set; }
            public event EventHandler TicksChanged;

            public ManualTickSource(uint start) => Ticks = start;

            public void Advance(uint ticks)
            {
                // Unchecked so the count wraps past uint.MaxValue to 0 instead of throwing.
                Ticks = unchecked(Ticks + ticks);
                TicksChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void SystemTimerFiresAndADisposedTimerDoesNot()
        {
            var fired = new ManualResetEventSlim();
            var disposedFired = false;
            using var timer = new SystemTimer(fired.Set);
            var disposed = new SystemTimer(() => disposedFired = true);

            disposed.Dispose();
            // Changing a disposed timer must not schedule it, so disposedFired stays false even
            // with a zero due time.
            disposed.Change(TimeSpan.Zero);
            timer.Change(TimeSpan.FromMilliseconds(100));

            Assert.True(fired.Wait(Bound));
            Assert.False(disposedFired);
        }

        [Fact]
        public void TestClockFiresTestTimerAtItsDueTimeUntilDisposed()
        {
            var clock = new TestClock();
            var firedAt = new List<DateTime>();
            TestTimer timer = null;
            timer = clock.CreateTimer(() =>
            {
                firedAt.Add(clock.UtcNow);
                // The callback re-arms the timer, making it fire every ten seconds.
                timer.Change(TimeSpan.FromSeconds(10));
            }, TimeSpan.FromSeconds(10));

            clock.FastForward(TimeSpan.FromSeconds(9));
            Assert.Empty(firedAt);

            clock.FastForward(TimeSpan.FromSeconds(26));
            var start = TestClock.DefaultNow;
            // 9 s then 26 s brings the clock to 35 s, so the timer fired at 10, 20 and 30 s, each
            // at its own due time.
            Assert.Equal(new[] { start.AddSeconds(10), start.AddSeconds(20), start.AddSeconds(30) }, firedAt);
            Assert.Equal(start.AddSeconds(35), clock.UtcNow);

            timer.Dispose();
            clock.FastForward(TimeSpan.FromMinutes(1));
            Assert.Equal(3, firedAt.Count);
            Assert.Throws<ArgumentOutOfRangeException>(() => clock.FastForward(TimeSpan.FromSeconds(-1)));
        }

        [Fact]
        public void SleepAsyncEndsWhenTheClockPassesTheTimeoutOrIsCancelled()
        {
            var clock = new TestClock();
            var sleep = clock.SleepAsync(TimeSpan.FromSeconds(5));
            var cancellation = new CancellationTokenSource();
            var cancelled = clock.SleepAsync(TimeSpan.FromSeconds(5), cancellation.Token);

            clock.FastForward(TimeSpan.FromSeconds(4));
            Assert.False(sleep.IsCompleted);
            cancellation.Cancel();
            // The uncancelled sleep ends exactly when the clock reaches its five seconds.
            clock.FastForward(TimeSpan.FromSeconds(1));

            Assert.True(sleep.IsCompletedSuccessfully);
            Assert.True(cancelled.IsCanceled);
            // Wait would wrap a faulted task's exception in AggregateException, so SleepAsync must
            // throw the argument error directly.
            Assert.Throws<ArgumentOutOfRangeException>(() => clock.SleepAsync(TimeSpan.FromSeconds(-2)).Wait());
        }

        [Fact]
        public void TickSourceClockAdvancesWithTheTicksAcrossTheWrapAround()
        {
            // 500 ticks below the wrap: advancing 1500 passes 0 and ends at 1000, and the
            // unchecked difference is still 1500 ticks, that is 1500 ms.
            var ticks = new ManualTickSource(uint.MaxValue - 499);
            var start = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var clock = new TickSourceClock(ticks, new TestClock(start));

            ticks.Advance(1500);

            Assert.Equal(start.AddMilliseconds(1500), clock.UtcNow);
        }

        [Fact]
        public void TickSourceClockTimerElapsesWhenItsTickIsReached()
        {
            var ticks = new ManualTickSource(1000);
            var clock = new TickSourceClock(ticks, new TestClock());
            var fired = 0;
            clock.CreateTimer(() => fired++, TimeSpan.FromMilliseconds(100));

            ticks.Advance(99);
            Assert.Equal(0, fired);
            ticks.Advance(1);
            Assert.Equal(1, fired);
            ticks.Advance(500);
            // The timer is one-shot: further ticks do not fire it again.
            Assert.Equal(1, fired);
        }

        [Fact]
        public void TickSourceClockTimerStopsWhenDisposedOrInfiniteAndFiresAtOnceWhenPast()
        {
            var ticks = new ManualTickSource(1000);
            var clock = new TickSourceClock(ticks, new TestClock());
            var fired = 0;
            var disposed = clock.CreateTimer(() => fired++, TimeSpan.FromMilliseconds(100));
            var stopped = clock.CreateTimer(() => fired++, TimeSpan.FromMilliseconds(100));

            disposed.Dispose();
            stopped.Change(Timeout.InfiniteTimeSpan);
            ticks.Advance(200);
            Assert.Equal(0, fired);

            // A due time already past fires at once inside Change, with no tick needed.
            stopped.Change(clock.UtcNow.AddSeconds(-1));
            Assert.Equal(1, fired);
        }

        [Fact]
        public void TickSourceClockTimerElapsesAtAnAbsoluteTimeOfThisClock()
        {
            var ticks = new ManualTickSource(1000);
            var clock = new TickSourceClock(ticks, new TestClock());
            var fired = 0;
            // Created without a due time, it does not fire while the first 1000 ticks pass.
            var timer = clock.CreateTimer(() => fired++);

            ticks.Advance(1000);
            timer.Change(clock.UtcNow.AddMilliseconds(100));
            ticks.Advance(100);

            Assert.Equal(1, fired);
        }

        [Fact]
        public void TickSourceWithHigherFrequencyWrapsWithTheWrappedTicks()
        {
            var ticks = new ManualTickSource(3_000_000_000);
            var doubled = ticks.WithFrequency(2000);

            // 3,000,000,000 doubled is 6,000,000,000, which wraps to 1,705,032,704, and the scaled
            // ticks must equal that.
            Assert.Equal(unchecked(3_000_000_000u * 2), doubled.Ticks);
        }

        // HighResTickSource's tick duration was TicksPerSecond / Stopwatch.Frequency, 0 where the frequency is 1e9.
        [Fact]
        public void TickSourceClockOnHighResTicksAdvances()
        {
            var clock = new TickSourceClock(new HighResTickSource(1000));
            var before = clock.UtcNow;

            Thread.Sleep(30);

            // The bound is below the 30 ms slept, so coarse sleep timing does not fail the test.
            Assert.True(clock.UtcNow - before >= TimeSpan.FromMilliseconds(20));

            var millisecondTicks = new HighResTickSource(TimeSpan.FromMilliseconds(1)); // ticks and frequency follow the given duration
            Assert.Equal((1000u, TimeSpan.FromMilliseconds(1)), (millisecondTicks.Frequency, millisecondTicks.TickDuration));
        }

        [Fact]
        public void DriftCorrectorOnHighResTicksSubtractsTheDrift()
        {
            var reference = new TestClock();
            var drifting = new TestClock(TestClock.DefaultNow.AddSeconds(1));
            var highRes = new HighResTickSource(1000);
            var corrector = new TickSourceDriftCorrector(highRes, new ClockDrift(drifting, reference));
            // One second expressed in this source's ticks: the drifting clock is one second ahead
            // of the reference.
            var driftTicks = (uint)(TimeSpan.TicksPerSecond / highRes.TickDuration.Ticks);

            var rawBefore = highRes.Ticks;
            var corrected = corrector.Ticks;
            var rawAfter = highRes.Ticks;

            // The corrected read lies between two raw reads, so raw minus corrected is the drift
            // plus at most the ticks between those reads.
            Assert.InRange(unchecked(rawAfter - corrected), driftTicks, driftTicks + unchecked(rawAfter - rawBefore));
        }
    }
}

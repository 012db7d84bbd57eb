/*
 * Checks ActionScheduler against a TestClock: actions run when FastForward passes their time, in
 * time order, whether given as a delay or an absolute time; Reset drops pending actions. A
 * throwing action is reported through OnException and later actions still run, while an exception
 * the handler leaves unobserved escapes from FastForward.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Test;
using MiroNor.Common.Utils;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class ActionSchedulerTests
    {
        [Fact]
        public void ActionsRunInTimeOrderWhenTheirTimeComes()
        {
            var clock = new TestClock();
            using var scheduler = new ActionScheduler(clock);
            var ran = new List<string>();

            // Added out of time order; both 10 s actions run on the same tick in the order they
            // were added.
            scheduler.Schedule(TimeSpan.FromSeconds(10), () => ran.Add("late"));
            scheduler.Schedule(TimeSpan.FromSeconds(5), () => ran.Add("early"));
            scheduler.Schedule(clock.UtcNow.AddSeconds(10), () => ran.Add("late too"));

            // At 6 s only the 5 s action is due.
            clock.FastForward(TimeSpan.FromSeconds(6));
            Assert.Equal(new[] { "early" }, ran);

            clock.FastForward(TimeSpan.FromSeconds(4));
            Assert.Equal(new[] { "early", "late", "late too" }, ran);

            // Reset discards this 1 s action before its time, so nothing runs when the clock
            // passes it.
            scheduler.Schedule(TimeSpan.FromSeconds(1), () => ran.Add("dropped"));
            scheduler.Reset();
            clock.FastForward(TimeSpan.FromSeconds(5));
            Assert.Equal(3, ran.Count);
        }

        [Fact]
        public void AFailingActionIsReportedAndRethrownOnlyWhenUnobserved()
        {
            var clock = new TestClock();
            using var scheduler = new ActionScheduler(clock);
            var ran = new List<string>();
            Exception reported = null;
            scheduler.OnException += (s, e) =>
            {
                reported = e.Exception;
                if (e.Exception is TimeoutException)
                    e.SetObserved();
            };

            scheduler.Schedule(TimeSpan.FromSeconds(1), () => throw new TimeoutException());
            scheduler.Schedule(TimeSpan.FromSeconds(1), () => ran.Add("next"));
            clock.FastForward(TimeSpan.FromSeconds(1));
            Assert.IsType<TimeoutException>(reported);
            Assert.Equal(new[] { "next" }, ran);

            scheduler.Schedule(TimeSpan.FromSeconds(1), () => throw new FormatException());
            // Not marked observed by the handler, so the exception escapes from the FastForward
            // call that ran the action.
            Assert.Throws<FormatException>(() => clock.FastForward(TimeSpan.FromSeconds(1)));
        }
    }
}

/*
 * Builds an AppStatusNotificationManager by hand and checks it through app start, a pause and a
 * shutdown. It is fed the runtime's registered status infos plus a hidden one, a recording
 * factory, a test clock and an interval func of 10 s. The factory is expected to receive only the
 * visible infos and to return one actionable notification with a fixed Id. The system notifier
 * records that notification as shown once and as withdrawn when the runtime shuts down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Log;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Resources;
using MiroNor.Common.Test;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.Portable
{
    [Collection(RuntimeCollection.Name)]
    public class AppStatusNotificationTests
    {
        /// <summary>
        /// An info that is never visible; its Updated accessors do nothing, so subscribing has no
        /// effect.
        /// </summary>
        private sealed class HiddenInfo : IAppStatusNotificationInfo
        {
            public bool IsVisible => false;
            public bool? Urgency => null;
            public IEnumerable<KeyValuePair<string, object>> Data => null;
            public string StatusLine => "Server connection OK";
            public event Action<IAppStatusNotificationInfo> Updated { add { } remove { } }
        }

        /// <summary>Builds the one status notification from the visible infos (as 022's factory does).</summary>
        private sealed class StatusFactory : IAppStatusNotificationFactory
        {
            /// <summary>
            /// A static Id created once per test run lets the test match the shown notification to
            /// this factory.
            /// </summary>
            public static readonly Guid Id = Guid.NewGuid();
            /// <summary>
            /// Holds the infos of the latest call and is overwritten by each call.
            /// </summary>
            public IAppStatusNotificationInfo[] Received;

            public Task<IActionableNotification> GetNotificationAsync(IEnumerable<IAppStatusNotificationInfo> info)
            {
                // ToArray takes one snapshot, so Received and the Description are built from the
                // same infos.
                Received = info.ToArray();
                IActionableNotification notification = new ActionableNotification(ModuleAssets.AppStatusNotificationResumeTemplate)
                {
                    Id = Id,
                    Description = string.Join("\n", Received.Select(i => i.StatusLine)),
                };
                return Task.FromResult(notification);
            }
        }

        [Fact]
        public async Task APauseShowsOneStatusNotificationFromTheVisibleInfosAndStoppingWithdrawsIt()
        {
            using var runtime = await PortableRuntime.StartAsync();
            var clock = new TestClock();
            var timers = new List<TimeSpan>();
            // Records the remaining timeout of each timer the manager schedules on the test clock.
            clock.OnTimerScheduled += timer => timers.Add(timer.RemainingTimeout);
            var factory = new StatusFactory();
            var infos = runtime.Locator.GetServicesOfType<IAppStatusNotificationInfo>().Select(i => i.Instance).Append(new HiddenInfo());
            // The interval func asks for 10 s, which is below the minimum that the assertion after
            // start expects.
            var manager = new AppStatusNotificationManager(infos, factory, runtime.Get<IAppLifetime>(),
                runtime.Get<ISystemNotificationsChannel>(), clock, Logging.Null, () => TimeSpan.FromSeconds(10));

            runtime.Get<ICanTriggerAppLifetime>().AppIsStarted();
            Assert.Equal(TimeSpan.FromSeconds(30), timers.Last()); // the update interval is at least 30 s

            var pausing = runtime.Get<IAppControl>().TryPauseAsync();
            runtime.Dialog.Next().Answer(true);
            Assert.True(await pausing.WaitAsync(PortableRuntime.Wait));

            Assert.True(PortableRuntime.Eventually(() => runtime.SystemNotifier.Shown.Count == 1));
            var shown = runtime.SystemNotifier.Shown.Single();
            Assert.Equal(StatusFactory.Id, shown.Id);
            Assert.Equal(FrameworkStrings.Caption_PauseAppStatusInfo, shown.Description);
            // Only the pause info reached the factory, so HiddenInfo was left out.
            Assert.IsType<AppPauseStatusNotificationInfo>(Assert.Single(factory.Received));

            await runtime.ShutdownAsync(); // the app stops

            // Assert.Same requires the withdrawn object to be the very notification that was
            // shown.
            Assert.Same(shown, Assert.Single(runtime.SystemNotifier.Withdrawn));
        }
    }
}

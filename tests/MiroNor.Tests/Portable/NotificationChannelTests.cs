/*
 * Tests the notification channels against a RecordingNotifier and a TestClock.
 * NotificationsChannel keeps notifications by Id and re-notifies on a timer until a notification
 * resolves. It raises ChannelChanged with the current count and forwards only non-blank messages.
 * SystemNotificationsChannel registers templates and hands a scheduled time to the notifier, and
 * NotificationsListViewModel mirrors a channel's contents through an IUIThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Log;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Test;
using MiroNor.Common.ViewModels;
using Xunit;

namespace MiroNor.Tests.Portable
{
    public class NotificationChannelTests
    {
        private sealed class InlineUIThread : IUIThread
        {
            /// <summary>
            /// Runs the action inline, so the view model has changed by the time each channel call
            /// returns.
            /// </summary>
            public void Run(Action action) => action();
        }

        /// <summary>
        /// Each call creates a notification with a new Id; its TryResolve reports whatever the func
        /// returns at the moment it is asked.
        /// </summary>
        private static ResolvableNotification Lost(Func<bool> resolves) =>
            new ResolvableNotification { Id = Guid.NewGuid(), Title = "Registration lost", TryResolve = () => Task.FromResult(resolves()) };

        [Fact]
        public async Task AChannelShowsReNotifiesResolvesAndRemovesItsNotifications()
        {
            var clock = new TestClock();
            var notifier = new RecordingNotifier();
            var channel = new NotificationsChannel(notifier, clock);
            var counts = new List<int>();
            // Records the channel's count at each change event.
            channel.ChannelChanged += (sender, e) => counts.Add(e.Count);
            var online = false;
            var lost = Lost(() => online);

            // Added with a re-notify interval of 5 minutes.
            channel.Add(lost, true, TimeSpan.FromMinutes(5));
            channel.Add(lost, false, (DateTime?)null); // the same Id again: listed once
            Assert.Same(lost, channel.FindByType(lost.Id));
            // After 5 minutes the notifier shows the notification twice and withdraws it once.
            clock.FastForward(TimeSpan.FromMinutes(5)); // re-notified: withdrawn and shown again
            Assert.Equal(new INotification[] { lost, lost }, notifier.Shown);
            Assert.Equal(new INotification[] { lost }, notifier.Withdrawn);

            // While the func returns false, resolving fails and the notification stays listed.
            Assert.False(await channel.TryResolve(lost.Id));
            online = true;
            // A successful resolve removes the notification and withdraws it a second time.
            Assert.True(await channel.TryResolve(lost.Id));
            Assert.Equal(0, channel.Count());
            Assert.Equal(2, notifier.Withdrawn.Count);
            clock.FastForward(TimeSpan.FromMinutes(10)); // no re-notify once resolved
            Assert.Equal(2, notifier.Shown.Count);
            // Only the first add and the removal raised ChannelChanged; the duplicate add and the
            // re-notify raised none.
            Assert.Equal(new[] { 1, 0 }, counts);

            // A whitespace-only message is dropped, so only the second message reaches the
            // notifier.
            channel.NotifyWithMessage(" ");
            channel.NotifyWithMessage("Settings saved");
            Assert.Equal(new[] { "Settings saved" }, notifier.Messages);
        }

        [Fact]
        public void TheSystemChannelRegistersTemplatesAndSchedulesActionableNotifications()
        {
            var notifier = new RecordingNotifier();
            var channel = new SystemNotificationsChannel(notifier, new TestClock());
            var responses = new List<string>();
            // Template "RETRY" offers one action, RETRY_NOW, and its handler collects every
            // response it receives.
            var template = new ActionableNotificationTemplate("RETRY", "", "", new INotificationAction[] { new NotificationAction("RETRY_NOW", "Retry") },
                (notification, response) => responses.Add(response));
            object sender = null;
            channel.ChannelChanged += (s, e) => sender = s;

            channel.RegisterTemplate(template);
            var failed = new ActionableNotification(template) { Id = Guid.NewGuid(), Title = "Upload failed" };
            // A fixed UTC instant, which the notifier must receive unchanged as the scheduled
            // time.
            var at = new DateTime(2030, 1, 1, 8, 0, 0, DateTimeKind.Utc);
            channel.Add(failed, true, at);
            // The template's handler is invoked directly with the action id, as a tapped action
            // would invoke it.
            failed.Template.HandleResponse(failed, "RETRY_NOW");

            Assert.Equal(new[] { "RETRY" }, notifier.Templates);
            Assert.Same(failed, notifier.Shown.Single());
            Assert.Equal(at, notifier.Scheduled.Single());
            Assert.Same(failed, channel.GetAll().Single());
            // The change event's sender is the channel itself.
            Assert.Same(channel, sender);
            Assert.Equal(new[] { "RETRY_NOW" }, responses);
        }

        [Fact]
        public async Task TheListViewModelFollowsTheChannel()
        {
            var notifier = new RecordingNotifier();
            var channel = new NotificationsChannel(notifier, new TestClock());
            var viewModel = new NotificationsListViewModel(Logging.Null, channel, new InlineUIThread());
            var first = Lost(() => true);
            var second = Lost(() => false);

            channel.Add(first, true, (DateTime?)null);
            channel.Add(second, true, (DateTime?)null);
            // Both sides are sorted by Id, so only the contents are compared, not the view model's
            // order.
            Assert.Equal(new[] { first, second }.OrderBy(n => n.Id), viewModel.Notifications.OrderBy(n => n.Id));

            // This overload takes the notification itself; it resolves and so drops out of the
            // view model.
            await channel.TryResolve(first);
            Assert.Same(second, viewModel.Notifications.Single());

            channel.RemoveAll(); // e.g. at sign-out
            Assert.Empty(viewModel.Notifications);
            // Two withdrawals in total: the first notification on resolve and the second on
            // RemoveAll.
            Assert.Equal(2, notifier.Withdrawn.Count);
        }
    }
}

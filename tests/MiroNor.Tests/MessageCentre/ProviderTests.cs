/*
 * Checks how the app's NotificationProvider handles stored notifications over time: expiry,
 * purging, sequence numbers that come back, resent replies and the list order. ReceiverApp starts
 * an app registered with the hosted MessageCentre, and a TestClock can drive its polls and timers.
 * Notifications are sent through the admin client. NextReceived subscribes before the send, so an
 * arrival cannot be missed. Until polls a condition every 10 ms, up to ReceiverApp.Wait, for
 * effects that land asynchronously, and AppRuntimeTests uses it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Test;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.ViewModels;
using MiroNor.Servers;
using MiroNor.Servers.MessageCentre;
using Xunit;
using SentNotification = MiroNor.MessageCentre.API.Common.Notification;

namespace MiroNor.Tests.MessageCentre
{
    /// <summary>What the app's NotificationProvider does with stored notifications: expiry, resending, the list.</summary>
    public class ProviderTests
    {
        /// <summary>
        /// By default the notification is high priority with 600 seconds to answer, and Reject is
        /// its default button.
        /// </summary>
        private static SentNotification Alert(string subject, int priority = Priority.High, int timeSpan = 600) =>
            new SentNotification { Priority = priority, TimeSpan = timeSpan, Subject = subject, Body = "Body of " + subject, Buttons = "Accept;Reject*" };

        /// <summary>
        /// Completes with the first notification raised after subscribing. Later ones call
        /// TrySetResult on a completed source, which does nothing, and the handler stays
        /// subscribed.
        /// </summary>
        private static Task<INotification> NextReceived(INotificationProvider provider)
        {
            var next = new TaskCompletionSource<INotification>(TaskCreationOptions.RunContinuationsAsynchronously);
            provider.NotificationReceived += n => next.TrySetResult(n);
            return next.Task.WaitAsync(ReceiverApp.Wait);
        }

        /// <summary>A test clock for the app, a minute ahead of the system time that stamps arriving messages (Notification.New).</summary>
        private static TestClock AppClock() => new TestClock(DateTime.UtcNow.AddMinutes(1));

        /// <summary>
        /// Checks the timeout only after a false result, so a condition that already holds passes
        /// at once.
        /// </summary>
        internal static async Task Until(Func<Task<bool>> condition, string what)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            while (!await condition())
            {
                Assert.True(stopwatch.Elapsed < ReceiverApp.Wait, "timed out waiting until " + what);
                await Task.Delay(10);
            }
        }

        [Fact]
        public async Task AnExpiredNotificationIsRepliedWithItsDefaultButtonAndKeptForTheCompletedPeriodOfTheAppsClock()
        {
            var clock = AppClock();
            // Collects every timer the app creates on this clock, so the purge timer can be picked
            // out by its 65-minute interval.
            var timers = new List<TestTimer>();
            clock.OnTimerCreated += timers.Add;
            using var app = await ReceiverApp.StartAsync(ReceiverTypes.Polling, s =>
            {
                s.ProcessingCompletedNotificationsInterval = TimeSpan.FromMinutes(65);
                s.DeleteCompletedNotificationsAfter = TimeSpan.FromHours(1);
            }, clock);
            // Single fails unless exactly one timer has 65 minutes remaining, and no other
            // interval here equals that.
            var purge = timers.Single(t => t.RemainingTimeout == TimeSpan.FromMinutes(65));
            var received = NextReceived(app.Provider);
            var messageId = (await app.Admin.AddAsync(app.RegistrationId, Alert("Drill"))).Items.Single().NotificationId;
            clock.FastForward(TimeSpan.FromSeconds(1)); // the first poll
            var id = (await received).Id;

            // Eleven minutes is past the 600-second TimeSpan, so the notification has expired when
            // the list is next read.
            clock.JumpForward(TimeSpan.FromMinutes(11)); // 10 minutes to answer have passed
            await app.Provider.GetAsync(); // the list's sync answers expired notifications
            await Until(async () => (await app.Admin.GetNotificationAsync(messageId)).ConfirmedWith == "Reject", "the default button was sent");
            await Until(async () => (await app.Provider.GetAsync(id)).ReplyState != ReplyState.Sending, "the app stored how the reply went"); // it does so after the server answered
            var replied = await app.Provider.GetAsync(id);
            Assert.Equal((true, "Reject", ReplyState.Delivered), (replied.IsCompleted, replied.RepliedWith, replied.ReplyState));

            clock.FastForward(TimeSpan.FromMinutes(54)); // the purge runs 54 minutes after the reply: kept
            await Until(() => Task.FromResult(purge.IsWaiting), "the purge ran");
            Assert.NotNull(await app.Provider.GetAsync(id));
            // Timeline: the reply came at about 11 minutes. The first purge ran at 65 minutes,
            // when the reply was 54 minutes old, which is under the one-hour
            // DeleteCompletedNotificationsAfter. The second purge runs at 130 minutes, when the
            // reply is 119 minutes old, so it deletes the notification.
            clock.FastForward(TimeSpan.FromMinutes(65));
            await Until(() => Task.FromResult(purge.IsWaiting), "the purge ran again");
            Assert.Null(await app.Provider.GetAsync(id));
        }

        [Fact]
        public async Task ANewNotificationReusingTheSequenceNumberOfAnExpiredOneIsShown()
        {
            var clock = AppClock();
            using var app = await ReceiverApp.StartAsync(ReceiverTypes.Polling, clock: clock);
            var first = NextReceived(app.Provider);
            await app.Admin.AddAsync(app.RegistrationId, Alert("Drill"));
            clock.FastForward(TimeSpan.FromSeconds(1));
            var expired = await first;
            // The first notification's 600 seconds are now long past.
            clock.JumpForward(TimeSpan.FromMinutes(11));

            using var restarted = new ServerHost(); // the MessageCentre starts again from sequence number 1
            MessageCentreServer.AddTo(restarted, app.Registrations);
            restarted.Start(0);
            // From now on the app polls the new server.
            app.Settings.NotificationCentreUri = new Uri(restarted.BaseAddress, MessageCentreServer.Prefix).AbsoluteUri;
            var second = NextReceived(app.Provider);
            // A one-hour TimeSpan keeps this notification live, although the app clock is already
            // eleven minutes ahead.
            await new MiroNor.MessageCentre.API.Runtime.Client(new WebApiClient().WithAddress(app.Settings.NotificationCentreUri))
                .AddAsync(app.RegistrationId, Alert("Drill", timeSpan: 3600));
            clock.FastForward(TimeSpan.FromSeconds(2)); // the next poll

            var shown = await second;
            // The new notification has the same number 1 as the expired one, yet it is shown and
            // stored separately, which makes two in the list.
            Assert.Equal(1, shown.SequenceNumber);
            Assert.NotEqual(expired.Id, shown.Id);
            Assert.Equal(2, (await app.Provider.GetAsync()).Count());
        }

        [Fact]
        public async Task AReplyTheMessageCentreDidNotGetIsResentWhenTheListSyncs()
        {
            using var app = await ReceiverApp.StartAsync(ReceiverTypes.Polling);
            var received = NextReceived(app.Provider);
            var messageId = (await app.Admin.AddAsync(app.RegistrationId, Alert("Drill"))).Items.Single().NotificationId;
            var id = (await received).Id;
            var centre = app.Settings.NotificationCentreUri;

            app.Settings.NotificationCentreUri = "http://127.0.0.1:1/" + MessageCentreServer.Prefix; // out of reach
            // With the centre unreachable, the reply is stored as SendingFailed and no exception
            // is thrown.
            Assert.Equal(ReplyState.SendingFailed, (await app.Provider.SendReplyAsync(id, "Accept").WaitAsync(ReceiverApp.Wait)).ReplyState);
            app.Settings.NotificationCentreUri = centre;
            var listUpdated = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            app.Provider.NotificationListUpdated += () => listUpdated.TrySetResult();
            // The sync resends undelivered replies to the restored address and raises
            // NotificationListUpdated, which the test awaits.
            await app.Get<NotificationListViewModel>().SyncAndResendUndeliveredNotificationsAsync();

            await listUpdated.Task.WaitAsync(ReceiverApp.Wait);
            Assert.Equal(ReplyState.Delivered, (await app.Provider.GetAsync(id)).ReplyState);
            Assert.Equal("Accept", (await app.Admin.GetNotificationAsync(messageId)).ConfirmedWith);
        }

        [Fact]
        public async Task TheListShowsActiveNotificationsByPriorityThenCompletedOnesAndClearsTheCompletedAfterConfirmation()
        {
            using var app = await ReceiverApp.StartAsync(ReceiverTypes.Polling);
            // The three notifications are sent in the order Lunch, Fire, Drill, with normal,
            // critical and high priority.
            var lunch = (await app.Admin.AddAsync(app.RegistrationId, Alert("Lunch", Priority.Normal))).Items.Single().NotificationId;
            await app.Admin.AddAsync(app.RegistrationId, Alert("Fire", Priority.Critical));
            await app.Admin.AddAsync(app.RegistrationId, Alert("Drill"));
            // Polling may take several rounds, so the test waits until the provider has stored all
            // three.
            await Until(async () => (await app.Provider.GetAsync()).Count() == 3, "all three arrived");
            var lunchId = (await app.Provider.GetAsync()).Single(n => n.MessageId == lunch).Id;
            // Replying to Lunch completes it.
            await app.Provider.SendReplyAsync(lunchId, "Accept");
            var list = app.Get<NotificationListViewModel>();

            await list.SyncAsync();
            // Active notifications come first, critical before high, and the completed Lunch comes
            // last whatever its priority.
            Assert.Equal(new[] { "Fire", "Drill", "Lunch" }, list.Items.Select(n => n.Subject));
            Assert.Equal(new[] { false, false, true }, list.Items.Select(n => n.IsCompleted));

            list.ClearCompleted();
            // Clearing asks for confirmation, and answering no leaves all three.
            app.Dialog.Next().Answer(false);
            await list.SyncAsync();
            Assert.Equal(3, list.Items.Count);
            list.ClearCompleted();
            // Confirming removes the completed notification from the list and from the provider's
            // store. The list resyncs by itself, which is why the test waits.
            app.Dialog.Next().Answer(true);
            await Until(() => Task.FromResult(list.Items.Count == 2), "the list synced after clearing");
            Assert.Equal(new[] { "Fire", "Drill" }, list.Items.Select(n => n.Subject));
            Assert.Equal(2, (await app.Provider.GetAsync()).Count());
        }
    }
}

/*
 * Sends notifications through the MessageCentre's admin routes and checks that the app's
 * NotificationProvider receives them by polling or by socket. It also checks that the provider
 * applies updates and deletions, and that replies reach the MessageCentre, which records them.
 * Next subscribes through an action the caller passes, before anything is sent, and yields the
 * first notification raised within ReceiverApp.Wait. AssertArrived then checks the notification's
 * fields, the copy the provider stored, and the Acknowledged state on the server. Each test starts
 * its own ReceiverApp with a single receiver type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.MessageCentre.API.Common;
using MiroNor.MessageCentre.Common;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Portable.Communication;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.Servers.MessageCentre;
using Xunit;
using SentNotification = MiroNor.MessageCentre.API.Common.Notification;

namespace MiroNor.Tests.MessageCentre
{
    /// <summary>Notifications sent through the MessageCentre's admin route reach the app's NotificationProvider and its replies reach the MessageCentre.</summary>
    public class ReceiveAndReplyTests
    {
        /// <summary>
        /// The body keeps its markdown asterisks as sent, and the star after Reject makes Reject
        /// the default button.
        /// </summary>
        private static SentNotification Alert() =>
            new SentNotification { Priority = Priority.High, TimeSpan = 3600, Subject = "Fire drill", Body = "Meet at the **car park**", Buttons = "Accept;Reject*" };

        /// <summary>
        /// The subscribe action picks the event, so one helper serves received, updated and
        /// dismissed notifications.
        /// </summary>
        private static Task<INotification> Next(INotificationProvider provider, Action<INotificationProvider, Action<INotification>> subscribe)
        {
            var next = new TaskCompletionSource<INotification>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe(provider, n => next.TrySetResult(n));
            return next.Task.WaitAsync(ReceiverApp.Wait);
        }

        private static Task<INotification> NextReceived(INotificationProvider provider) => Next(provider, (p, a) => p.NotificationReceived += a);

        private static async Task AssertArrived(ReceiverApp app, INotification received, Guid messageId, string sender)
        {
            // Sender names the receiver that took the notification: NotificationService for
            // polling, or the socket receiver's type name. Each app's first notification is number
            // 1.
            Assert.Equal((sender, 1, messageId), (received.Sender, received.SequenceNumber, received.MessageId));
            Assert.Equal(("Fire drill", "Meet at the **car park**", Priority.High), (received.Subject, received.Message, received.Priority));
            // The trailing star is stripped from the button text, and that button becomes
            // DefaultButton.
            Assert.Equal(new[] { "Accept", "Reject" }, received.Buttons);
            Assert.Equal("Reject", received.DefaultButton);
            // The check is a range because some time passes between sending with a one-hour
            // TimeSpan and receiving.
            Assert.InRange(received.ExpireTimeout, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));

            var stored = await app.Provider.GetAsync(received.Id);
            Assert.Equal(("Fire drill", messageId, false), (stored.Subject, stored.MessageId, stored.IsCompleted));
            // The server marks the notification Acknowledged once the app has taken it.
            Assert.Contains(nameof(NotificationState.Acknowledged), (await app.Admin.GetNotificationAsync(messageId)).State);
        }

        [Fact]
        public async Task SentNotificationArrivesByPolling()
        {
            using var app = await ReceiverApp.StartAsync(ReceiverTypes.Polling);
            var received = NextReceived(app.Provider);

            var sent = (await app.Admin.AddAsync(app.RegistrationId, Alert())).Items.Single();

            // Type Queue means the MessageCentre queued the notification for polling.
            Assert.Equal((ProviderType.Queue, 1), (sent.Type, sent.SequenceNr));
            await AssertArrived(app, await received, sent.NotificationId, "NotificationService");
        }

        [Fact]
        public async Task SentNotificationArrivesOnTheSocketAdvertisedByTheRegistration()
        {
            using var app = await ReceiverApp.StartAsync(ReceiverTypes.Socket);
            // With only a socket receiver, Single picks it, and it is already open before any
            // message.
            var socket = (ISocketNotificationReceiver)app.Provider.GetReceivers().Single();
            Assert.Equal(SocketState.Open, socket.State);
            // Registering the host and the socket's port lets the MessageCentre write to the
            // socket.
            app.Registrations.Set(new RegisteredDevice { RegistrationId = app.RegistrationId, Host = "127.0.0.1", CommunicationPort = socket.Port });
            var received = NextReceived(app.Provider);

            var sent = (await app.Admin.AddAsync(app.RegistrationId, Alert())).Items.Single();

            Assert.Equal(ProviderType.Socket, sent.Type);
            await AssertArrived(app, await received, sent.NotificationId, nameof(SocketNotificationReceiver));
            Assert.Empty((await app.Admin.DequeAsync(app.RegistrationId)).Notifications); // written to the socket, not queued as well
        }

        [Fact]
        public async Task UpdateAndDeleteMessagesChangeAndRemoveTheStoredNotification()
        {
            using var app = await ReceiverApp.StartAsync(ReceiverTypes.Polling);
            var received = NextReceived(app.Provider);
            var messageId = (await app.Admin.AddAsync(app.RegistrationId, Alert())).Items.Single().NotificationId;
            var id = (await received).Id;

            // Subscribes before the update is sent, so the event cannot be missed.
            var updated = Next(app.Provider, (p, a) => p.NotificationUpdated += a);
            await app.Admin.UpdateAsync(new NotificationUpdate { Id = messageId, Subject = "Fire drill moved", Body = "Meet at the gate" });
            Assert.Equal(("Fire drill moved", "Meet at the gate"), ((await updated).Subject, (await updated).Message));
            var stored = await app.Provider.GetAsync(id);
            // The update changed the stored notification in place, so there is still only one.
            Assert.Equal(("Fire drill moved", "Meet at the gate", 1), (stored.Subject, stored.Message, (await app.Provider.GetAsync()).Count()));

            var dismissed = Next(app.Provider, (p, a) => p.NotificationDismissed += a);
            // The deletion reaches the app as a dismissal of the same stored id, and the stored
            // notification is removed.
            await app.Admin.DeleteAsync(messageId);
            Assert.Equal(id, (await dismissed).Id);
            Assert.Null(await app.Provider.GetAsync(id));
        }

        [Fact]
        public async Task ReplyGoesThroughTheSenderAndTheMessageCentreRecordsIt()
        {
            using var app = await ReceiverApp.StartAsync(ReceiverTypes.Polling);
            var received = NextReceived(app.Provider);
            var messageId = (await app.Admin.AddAsync(app.RegistrationId, Alert())).Items.Single().NotificationId;
            var id = (await received).Id;

            // SendReplyAsync returns the notification with the reply's outcome once the
            // MessageCentre has answered.
            var replied = await app.Provider.SendReplyAsync(id, "Accept").WaitAsync(ReceiverApp.Wait);

            Assert.Equal((true, "Accept", ReplyState.Delivered), (replied.IsCompleted, replied.RepliedWith, replied.ReplyState));
            Assert.Equal(ReplyState.Delivered, (await app.Provider.GetAsync(id)).ReplyState);
            var details = await app.Admin.GetNotificationAsync(messageId);
            // ConfirmedBy records the replying registration id as text.
            Assert.Equal(("Accept", app.RegistrationId.ToString()), (details.ConfirmedWith, details.ConfirmedBy));
            Assert.Contains(nameof(NotificationState.Confirmed), details.State);
            var trace = await app.Admin.GetNotificationTracesAsync(messageId, null);
            // The reply appears in the trace as the sequence number followed by the quoted button.
            Assert.Contains(trace, t => t.Details == "N001'Accept'" && t.RegistrationId == app.RegistrationId);
        }
    }
}

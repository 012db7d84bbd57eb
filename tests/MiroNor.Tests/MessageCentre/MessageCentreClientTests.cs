/*
 * Checks the MessageCentre client over HTTP against a MessageCentre server hosted per test
 * instance. The constructor registers three devices in a RegistrationDictionary: Alice's and Bob's
 * under acme, and one under globex. It then hands the dictionary to the server, starts the host
 * with port 0 and points a client at the reported address plus the server prefix. xUnit creates a
 * new instance for each test, so each test gets a fresh server, and Dispose stops it. Tests send
 * through the admin routes, read each device's queue through the device routes, and compare what
 * the admin queries report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Net.Http;
using MiroNor.MessageCentre.API.Common;
using MiroNor.MessageCentre.API.Runtime;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.Servers;
using MiroNor.Servers.MessageCentre;
using Xunit;

namespace MiroNor.Tests.MessageCentre
{
    /// <summary>020's MessageCentre client (admin and device routes) against the MessageCentre server.</summary>
    public sealed class MessageCentreClientTests : IDisposable
    {
        /// <summary>
        /// The ids are static and shared by all tests. Each test still gets its own server, so
        /// sequence numbers start at 1 in every test.
        /// </summary>
        private static readonly Guid Alice = Guid.NewGuid(), Bob = Guid.NewGuid();
        private static readonly Guid AliceDevice = Guid.NewGuid(), BobDevice = Guid.NewGuid(), OtherDevice = Guid.NewGuid();

        private readonly ServerHost _host = new ServerHost();
        private readonly Client _client;

        public MessageCentreClientTests()
        {
            var registrations = new RegistrationDictionary();
            registrations.Set(new RegisteredDevice { RegistrationId = AliceDevice, CompanyId = "acme", ApplicationKey = "Notification.Receiver", UserId = Alice, UserName = "alice" });
            registrations.Set(new RegisteredDevice { RegistrationId = BobDevice, CompanyId = "acme", ApplicationKey = "Notification.Receiver", UserId = Bob, UserName = "bob" });
            // A device of another company, which notifications to acme must not reach.
            registrations.Set(new RegisteredDevice { RegistrationId = OtherDevice, CompanyId = "globex", ApplicationKey = "Notification.Receiver", UserId = Guid.NewGuid() });
            MessageCentreServer.AddTo(_host, registrations);
            // With port 0 there is no fixed port, so the client is built from the BaseAddress the
            // host reports.
            _host.Start(0);
            _client = new Client(new WebApiClient().WithAddress(new Uri(_host.BaseAddress, MessageCentreServer.Prefix).AbsoluteUri));
        }

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// The details later report the TimeSpan of 600 seconds as a ten-minute ExpirationTimeout.
        /// </summary>
        private static Notification Alert(string subject, string buttons) =>
            new Notification { Priority = 2, TimeSpan = 600, Subject = subject, Body = "Body of " + subject, Buttons = buttons };

        [Fact]
        public async Task AdminRoutesSendToTheAppsRegistrationsOrOneUsersAndReportDetailsRecipientsAndTrace()
        {
            // Sending to the application reaches every acme registration of that key. Sending with
            // a user id reaches only that user's devices.
            var toApp = await _client.AddAsync("acme", "Notification.Receiver", Alert("Drill", "Yes*;No"));
            var toAlice = await _client.AddAsync(Alice, "acme", "Notification.Receiver", Alert("Call me", "OK"));

            // Ordering by "is Bob's device" puts Alice's first, because false sorts before true,
            // so the check does not depend on the server's order. Each device's first notification
            // is number 1.
            Assert.Equal(new[] { (AliceDevice.ToString(), 1), (BobDevice.ToString(), 1) }, toApp.Items.Select(i => (i.DeviceId, i.SequenceNr)).OrderBy(i => i.Item1 == BobDevice.ToString()));
            // The per-device counter continues, so Alice's second notification is number 2.
            Assert.Equal((AliceDevice.ToString(), 2), (toAlice.Items.Single().DeviceId, toAlice.Items.Single().SequenceNr));
            var aliceQueue = await _client.DequeAsync(AliceDevice);
            // The buttons "Yes*;No" arrive quoted as 'Yes'*'No', with the star kept after the
            // default. Alice's queue returns both messages in the order they were sent.
            Assert.Equal(new[] { "N001A'Yes'*'No'", "N002A'OK'" }, aliceQueue.Notifications);
            Assert.Equal(new[] { "N001A'Yes'*'No'" }, (await _client.DequeAsync(BobDevice)).Notifications);
            // The globex device received nothing.
            Assert.Empty((await _client.DequeAsync(OtherDevice)).Notifications);

            var id = toApp.Items.First().NotificationId;
            // The user filter finds only the notification addressed to Alice directly, not the one
            // sent to the whole application.
            Assert.Equal(new[] { "Drill", "Call me" }, (await _client.GetAsync(cid: "acme")).Select(d => d.Subject));
            Assert.Equal(new[] { "Call me" }, (await _client.GetAsync(userId: Alice)).Select(d => d.Subject));
            Assert.Equal(new[] { "Drill" }, (await _client.GetAsync(registrationId: BobDevice)).Select(d => d.Subject));
            var details = await _client.GetNotificationAsync(id);
            // Options keeps the buttons as sent, and the 600 seconds read back as ten minutes.
            Assert.Equal(("acme", "Drill", "Body of Drill", "Yes*;No", TimeSpan.FromMinutes(10)), (details.CId, details.Subject, details.Body, details.Options, details.ExpirationTimeout));
            Assert.Contains(nameof(NotificationState.Sent), details.State);

            var recipients = (await _client.GetNotificationRecipientsAsync(id)).ToList();
            Assert.Equal(new HashSet<Guid> { AliceDevice, BobDevice }, recipients.Select(r => r.RegistrationId).ToHashSet());
            // Traces are fetched per recipient by the recipient's Id. Bob's trace shows the add
            // delivered to his polling queue with the same message text.
            var trace = (await _client.GetNotificationTracesAsync(id, recipients.Single(r => r.RegistrationId == BobDevice).Id)).Single();
            Assert.Equal((BobDevice, ReceiverTypes.Polling, NotificationDeliveryState.Sent, NotificationType.Add, "N001A'Yes'*'No'"),
                         (trace.RegistrationId, trace.Channel, trace.State, trace.Operation, trace.Details));
        }

        [Fact]
        public async Task UpdateAndDeleteReachTheRecipientAsUAndDMessagesAndAckGivesTheStoredNotification()
        {
            // Sends straight to one registration, then dequeues the add so that the queue holds
            // only what follows.
            var id = (await _client.AddAsync(AliceDevice, Alert("Drill", "Yes;No"))).Items.Single().NotificationId;
            await _client.DequeAsync(AliceDevice);

            // Besides the new body and buttons, ConfirmOption marks the notification confirmed
            // with Go, as the ack shows.
            await _client.UpdateAsync(new NotificationUpdate { Id = id, Body = "Moved", Buttons = "Go*", ConfirmOption = "Go" });
            var update = (await _client.DequeAsync(AliceDevice)).Notifications.Single();
            var ack = await _client.AcknowledgeAsync(AliceDevice, new AcknowledgeData { Message = update });

            // An update keeps sequence number 001 and carries only the new buttons, not the body.
            Assert.Equal("N001U'Go'*", update);
            // Subject and priority 2 survive the update, which replaced only the body and buttons.
            Assert.Equal((id, 1, 2, "Drill", "Moved", "Go"), (ack.Data.Guid, ack.Data.Id, ack.Data.Priority, ack.Data.Subject, ack.Data.Body, ack.Data.Buttons.Single()));
            Assert.True(ack.State.HasFlag(NotificationState.Confirmed));
            Assert.Equal("Go", ack.ConfirmedWith);
            // Expiry is the creation time plus the ten minutes of TimeSpan 600.
            Assert.Equal(ack.Created.AddMinutes(10), ack.Expire);

            await _client.DeleteAsync(id);
            // A deletion is the sequence number followed by D, with no buttons.
            Assert.Equal("N001D", (await _client.DequeAsync(AliceDevice)).Notifications.Single());
        }

        // MessageCentreAPI.Client.cs: a relative Uri (a path under the client's address) threw on reading its AbsoluteUri.
        [Fact]
        public async Task ARelativeUriIsAPathUnderTheClientsAddress()
        {
            // A relative Uri is resolved under the WebApiClient's address, so this client reaches
            // the same server.
            var client = new Client(new WebApiClient().WithAddress(_host.BaseAddress.AbsoluteUri), new Uri(MessageCentreServer.Prefix, UriKind.Relative));
            Assert.Empty((await client.DequeAsync(OtherDevice)).Notifications);
        }

        [Fact]
        public async Task AckOfAnUnknownMessageIsNull()
        {
            // Number 042 was never sent to Alice, so the ack finds nothing and returns null
            // without throwing.
            Assert.Null(await _client.AcknowledgeAsync(AliceDevice, new AcknowledgeData { Message = "N042A'Yes'" }));
        }

        /// <summary>
        /// Each case pairs a reply with the start of the server's refusal. A space after the number
        /// breaks the format, and number 009 was never sent.
        /// </summary>
        [Theory]
        [InlineData("N001 'Yes'", "A reply reads N###'text'")]
        [InlineData("N009'Yes'", "No notification 009 was sent")]
        public async Task ReplyThatDoesNotNameASentNotificationIsRefused(string reply, string refusal)
        {
            await _client.AddAsync(AliceDevice, Alert("Drill", "Yes"));
            // ThrowsAnyAsync accepts any exception type, because only the message is checked.
            var refused = await Assert.ThrowsAnyAsync<Exception>(() => _client.ReplyAsync(AliceDevice, new ReplyData { Message = reply }));
            Assert.StartsWith(refusal, refused.Message);
        }
    }
}

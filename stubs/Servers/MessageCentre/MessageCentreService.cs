// Part of the stand-in for the product's servers (not in the repository): the MessageCentre, 020's
// INotificationServiceContract in memory. A notification sent to registrations is queued per registration as a raw
// message (N{seq:000}[A|U|D]'button'[*]..., see 022 Data/Notification.New) and written to the device's socket when its
// registration advertises a port; the device fetches the queue, acknowledges and replies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.MessageCentre.API.Common;
using MiroNor.MessageCentre.Common;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.MessageCentre.Common.Models;

namespace MiroNor.Servers.MessageCentre
{
    /// <summary>The MessageCentre's one registration entry point.</summary>
    public static class MessageCentreServer
    {
        /// <summary>Where the service is served on the host (the "Notification.Receiver" setting NotificationCentreUri).</summary>
        public const string Prefix = "miroNor/messageCentre/api/1.0/notifications";

        public static MessageCentreService AddTo(ServerHost host, IRegistrationLookup registrations = null)
        {
            var service = new MessageCentreService(registrations ?? new RegistrationDictionary());
            host.AddService(Prefix, typeof(INotificationServiceContract), service);
            return service;
        }
    }

    /// <remarks>
    /// Admin: POST {registrationId}, {cid}/{appKey} or {cid}/{appKey}/{userId} with a Notification (Priority 1-4, TimeSpan
    /// in seconds, Subject, Body, Buttons as "Accept*;Reject" where "*" marks the default); POST "" updates, DELETE {id}
    /// deletes (both reach the devices as U and D messages); GET lists, {id}/details, {id}/recipients,
    /// {id}/recipients/{queuedId}/trace. Device: GET {registrationId}/queued takes up to 10 queued messages; POST
    /// {registrationId}/ack with a raw message gives the notification (null when unknown); POST {registrationId}/reply
    /// with N###'text' confirms it.
    /// </remarks>
    public sealed class MessageCentreService : INotificationServiceContract
    {
        private const int BatchSize = 10;
        private static readonly Regex RawSequence = new Regex(@"^\s*N(?<seq>\d{1,9})", RegexOptions.CultureInvariant);
        private static readonly Regex RawReply = new Regex(@"^N(?<seq>\d{1,9})'(?<text>[^']*)'$", RegexOptions.CultureInvariant);

        private readonly object _sync = new object();
        private readonly IRegistrationLookup _registrations;
        private readonly Dictionary<Guid, Sent> _notifications = new Dictionary<Guid, Sent>();
        private readonly Dictionary<Guid, Device> _devices = new Dictionary<Guid, Device>();
        private long _order;

        public MessageCentreService(IRegistrationLookup registrations)
        {
            _registrations = registrations;
        }

        /// <summary>How long a write to a device's socket may take.</summary>
        public TimeSpan SocketTimeout { get; set; } = TimeSpan.FromSeconds(2);

        public Task<NotificationResponse> AddAsync(string cid, string appKey, Notification notification) =>
            SendAsync(notification, cid, appKey, Targets(cid, appKey, null));

        public Task<NotificationResponse> AddAsync(Guid userId, string cid, string appKey, Notification notification) =>
            SendAsync(notification, cid, appKey, Targets(cid, appKey, userId));

        public Task<NotificationResponse> AddAsync(Guid registrationId, Notification notification)
        {
            var device = _registrations.Get(registrationId) ?? new RegisteredDevice { RegistrationId = registrationId };
            return SendAsync(notification, device.CompanyId, device.ApplicationKey, new List<RegisteredDevice> { device });
        }

        public Task<NotificationResponse> UpdateAsync(NotificationUpdate notification)
        {
            var buttons = notification.Buttons == null ? null : ParseButtons(notification.Buttons);
            List<Queued> messages;
            lock (_sync)
            {
                var sent = Find(notification.Id);
                if (notification.Priority > 0) sent.Priority = CheckPriority(notification.Priority);
                if (notification.TimeSpan > 0) sent.TimeSpan = notification.TimeSpan;
                if (notification.Subject != null) sent.Subject = notification.Subject;
                if (notification.Body != null) sent.Body = notification.Body;
                if (buttons != null) sent.Buttons = buttons;
                if (!string.IsNullOrEmpty(notification.ConfirmOption)) Confirm(sent, notification.ConfirmOption, "admin");
                sent.State |= NotificationState.Updated;
                messages = sent.Recipients.Select(r => Enqueue(r, NotificationType.Update)).ToList();
            }
            return DeliverAsync(messages);
        }

        public async Task DeleteAsync(Guid id)
        {
            List<Queued> messages;
            lock (_sync)
            {
                var sent = Find(id);
                sent.State |= NotificationState.Deleted;
                messages = sent.Recipients.Select(r => Enqueue(r, NotificationType.Delete)).ToList();
            }
            await DeliverAsync(messages);
        }

        public Task<IEnumerable<NotificationDetails>> GetAsync(string cid = null, string appKey = null, Guid userId = new Guid(), Guid registrationId = new Guid())
        {
            lock (_sync)
            {
                IEnumerable<NotificationDetails> list = _notifications.Values
                    .Where(n => (string.IsNullOrEmpty(cid) || string.Equals(n.CompanyId, cid, StringComparison.OrdinalIgnoreCase))
                                && (string.IsNullOrEmpty(appKey) || string.Equals(n.AppKey, appKey, StringComparison.OrdinalIgnoreCase))
                                && (userId == Guid.Empty || n.UserId == userId)
                                && (registrationId == Guid.Empty || n.Recipients.Any(r => r.RegistrationId == registrationId)))
                    .OrderBy(n => n.Created)
                    .Select(Details)
                    .ToList();
                return Task.FromResult(list);
            }
        }

        public Task<NotificationDetails> GetNotificationAsync(Guid id)
        {
            lock (_sync)
                return Task.FromResult(Details(Find(id)));
        }

        public Task<IEnumerable<NotificationRecipient>> GetNotificationRecipientsAsync(Guid id)
        {
            lock (_sync)
            {
                IEnumerable<NotificationRecipient> list = Find(id).Recipients.Select(r => new NotificationRecipient
                {
                    Id = r.Id,
                    NotificationId = id,
                    RegistrationId = r.RegistrationId,
                    ConfirmedAt = r.ConfirmedAt,
                    ConfirmedWith = r.ConfirmedWith,
                    ConfirmationChannel = r.ConfirmationChannel
                }).ToList();
                return Task.FromResult(list);
            }
        }

        public Task<IEnumerable<NotificationTraceInfo>> GetNotificationTracesAsync(Guid notificationId, Guid queuedId)
        {
            lock (_sync)
            {
                IEnumerable<NotificationTraceInfo> list = Find(notificationId).Recipients
                    .Where(r => queuedId == Guid.Empty || r.Id == queuedId)
                    .SelectMany(r => r.Trace)
                    .Select(Copy)
                    .ToList();
                return Task.FromResult(list);
            }
        }

        public Task ReplyAsync(Guid registrationId, ReplyData model)
        {
            var message = model?.Message?.Trim() ?? "";
            var match = RawReply.Match(message);
            if (!match.Success)
                throw new ArgumentException($"A reply reads N###'text', not '{message}'.");

            lock (_sync)
            {
                var recipient = FindRecipient(registrationId, int.Parse(match.Groups["seq"].Value))
                                ?? throw new KeyNotFoundException($"No notification {match.Groups["seq"].Value} was sent to {registrationId}.");
                var now = DateTime.UtcNow;
                recipient.ConfirmedAt = now;
                recipient.ConfirmedWith = match.Groups["text"].Value;
                recipient.ConfirmationChannel = "Reply";
                Confirm(recipient.Notification, recipient.ConfirmedWith, registrationId.ToString());
                recipient.Trace.Add(Trace(recipient, ReceiverTypes.None, NotificationDeliveryState.Sent, NotificationType.None, message, now));
            }
            return Task.CompletedTask;
        }

        public Task<QueuedNotificationsResponse> DequeAsync(Guid registrationId)
        {
            lock (_sync)
            {
                var response = new QueuedNotificationsResponse { Notifications = new List<string>() };
                if (!_devices.TryGetValue(registrationId, out var device))
                    return Task.FromResult(response);

                var taken = device.Queue.Take(BatchSize).ToList();
                device.Queue.RemoveRange(0, taken.Count);
                foreach (var queued in taken)
                {
                    queued.Trace.State = NotificationDeliveryState.Sent;
                    queued.Trace.SentTimestamp = DateTime.UtcNow;
                    queued.Recipient.Notification.State |= NotificationState.Sent;
                }
                response.Notifications = taken.Select(q => q.Raw).ToList();
                response.HasRemainingNotifications = device.Queue.Count > 0;
                return Task.FromResult(response);
            }
        }

        public Task<AcknowledgeResponse> AcknowledgeAsync(Guid registrationId, AcknowledgeData model)
        {
            var match = RawSequence.Match(model?.Message ?? "");
            lock (_sync)
            {
                var recipient = match.Success ? FindRecipient(registrationId, int.Parse(match.Groups["seq"].Value)) : null;
                if (recipient == null)
                    return Task.FromResult<AcknowledgeResponse>(null);

                var sent = recipient.Notification;
                sent.State |= NotificationState.Acknowledged;
                return Task.FromResult(new AcknowledgeResponse
                {
                    ServerTime = DateTime.UtcNow,
                    Created = sent.Created,
                    State = sent.State,
                    Expire = sent.Created.AddSeconds(sent.TimeSpan),
                    ConfirmedWith = sent.ConfirmedWith,
                    ConfirmedAt = sent.ConfirmedAt,
                    Data = new BaseNotification
                    {
                        Guid = sent.Id,
                        Id = recipient.SequenceNr,
                        Priority = sent.Priority,
                        TimeSpan = sent.TimeSpan,
                        Subject = sent.Subject,
                        Body = sent.Body,
                        Buttons = sent.Buttons.Select(b => b.Text).ToList(),
                        ConfirmedWith = sent.ConfirmedWith
                    }
                });
            }
        }

        private List<RegisteredDevice> Targets(string cid, string appKey, Guid? userId)
        {
            var targets = _registrations.Find(cid, appKey, userId).ToList();
            if (targets.Count == 0)
                throw new KeyNotFoundException($"No device is registered for {cid}/{appKey}{(userId == null ? "" : "/" + userId)}.");
            return targets;
        }

        private Task<NotificationResponse> SendAsync(Notification request, string cid, string appKey, List<RegisteredDevice> targets)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Body))
                throw new ArgumentException("A notification needs a body.");
            if (request.TimeSpan <= 0)
                throw new ArgumentException("A notification needs a positive TimeSpan (seconds).");
            var buttons = ParseButtons(request.Buttons);
            var priority = CheckPriority(request.Priority);

            List<Queued> messages;
            lock (_sync)
            {
                if (request.Id != Guid.Empty && _notifications.ContainsKey(request.Id))
                    return Task.FromResult(new NotificationResponse());

                var users = targets.Select(t => (t.UserId, t.UserName)).Distinct().ToList();
                var sent = new Sent
                {
                    Id = request.Id == Guid.Empty ? Guid.NewGuid() : request.Id,
                    CompanyId = cid,
                    AppKey = appKey,
                    UserId = users.Count == 1 ? users[0].UserId : Guid.Empty,
                    UserName = users.Count == 1 ? users[0].UserName : null,
                    Priority = priority,
                    TimeSpan = request.TimeSpan,
                    Subject = request.Subject,
                    Body = request.Body,
                    Buttons = buttons,
                    Created = DateTime.UtcNow,
                    State = NotificationState.Received
                };
                _notifications[sent.Id] = sent;

                messages = new List<Queued>();
                foreach (var target in targets)
                {
                    var device = DeviceOf(target.RegistrationId);
                    var recipient = new Recipient { Id = Guid.NewGuid(), Notification = sent, RegistrationId = target.RegistrationId, SequenceNr = ++device.LastSequence };
                    device.BySequence[recipient.SequenceNr] = recipient;
                    sent.Recipients.Add(recipient);
                    messages.Add(Enqueue(recipient, NotificationType.Add));
                }
            }
            return DeliverAsync(messages);
        }

        /// <summary>Writes each message to its device's socket when the registration advertises one; a message written there leaves the queue.</summary>
        private async Task<NotificationResponse> DeliverAsync(List<Queued> messages)
        {
            var items = new List<SendNotificationResponse>();
            foreach (var queued in messages)
            {
                var recipient = queued.Recipient;
                var item = new SendNotificationResponse
                {
                    NotificationId = recipient.Notification.Id,
                    Type = ProviderType.Queue,
                    HasSucceeded = true,
                    Code = 200,
                    Message = "queued",
                    DeviceId = recipient.RegistrationId.ToString(),
                    SequenceNr = recipient.SequenceNr
                };
                items.Add(item);

                var target = _registrations.Get(recipient.RegistrationId);
                if (string.IsNullOrEmpty(target?.Host) || target.CommunicationPort == null || !TryTake(queued))
                    continue;

                var endpoint = $"{target.Host}:{target.CommunicationPort}";
                var error = await WriteAsync(target.Host, target.CommunicationPort.Value, queued.Raw);
                lock (_sync)
                {
                    var now = DateTime.UtcNow;
                    if (error == null)
                    {
                        queued.Trace.Channel = ReceiverTypes.Socket;
                        queued.Trace.State = NotificationDeliveryState.Sent;
                        queued.Trace.SentTimestamp = now;
                        recipient.Notification.State |= NotificationState.Sent;
                        item.Type = ProviderType.Socket;
                        item.Message = "written to " + endpoint;
                    }
                    else
                    {
                        recipient.Trace.Add(Trace(recipient, ReceiverTypes.Socket, NotificationDeliveryState.Failed, queued.Trace.Operation, $"{queued.Raw} to {endpoint}: {error}", now));
                        var queue = DeviceOf(recipient.RegistrationId).Queue;
                        queue.Add(queued);
                        queue.Sort((a, b) => a.Order.CompareTo(b.Order));
                        item.Message = $"queued (socket {endpoint}: {error})";
                    }
                }
            }
            return new NotificationResponse(items);
        }

        private async Task<string> WriteAsync(string host, int port, string raw)
        {
            try
            {
                using (var cancellation = new CancellationTokenSource(SocketTimeout))
                using (var client = new TcpClient())
                {
                    await client.ConnectAsync(host, port, cancellation.Token);
                    var bytes = Encoding.UTF8.GetBytes(raw + "\n");
                    await client.GetStream().WriteAsync(bytes, 0, bytes.Length, cancellation.Token);
                }
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private bool TryTake(Queued queued)
        {
            lock (_sync)
                return DeviceOf(queued.Recipient.RegistrationId).Queue.Remove(queued);
        }

        private Queued Enqueue(Recipient recipient, NotificationType operation)
        {
            var sent = recipient.Notification;
            var raw = $"N{recipient.SequenceNr:000}" + (operation == NotificationType.Delete
                ? "D"
                : (operation == NotificationType.Update ? "U" : "A") + string.Concat(sent.Buttons.Select(b => $"'{b.Text}'" + (b.IsDefault ? "*" : ""))));
            var queued = new Queued
            {
                Order = ++_order,
                Raw = raw,
                Recipient = recipient,
                Trace = Trace(recipient, ReceiverTypes.Polling, NotificationDeliveryState.Pending, operation, raw, null)
            };
            recipient.Trace.Add(queued.Trace);
            DeviceOf(recipient.RegistrationId).Queue.Add(queued);
            sent.State |= NotificationState.Queued;
            return queued;
        }

        private static void Confirm(Sent sent, string with, string by)
        {
            if (sent.ConfirmedAt != null) return;
            sent.ConfirmedAt = DateTime.UtcNow;
            sent.ConfirmedWith = with;
            sent.ConfirmedBy = by;
            sent.State |= NotificationState.Confirmed;
        }

        private static NotificationTraceInfo Trace(Recipient recipient, ReceiverTypes channel, NotificationDeliveryState state, NotificationType operation, string details, DateTime? sentAt) =>
            new NotificationTraceInfo
            {
                NotificationId = recipient.Notification.Id,
                QueuedId = recipient.Id,
                RegistrationId = recipient.RegistrationId,
                SequenceNr = recipient.SequenceNr,
                Channel = channel,
                State = state,
                Scheduled = DateTime.UtcNow,
                SentTimestamp = sentAt,
                Operation = operation,
                Details = details
            };

        private static NotificationTraceInfo Copy(NotificationTraceInfo t) =>
            new NotificationTraceInfo
            {
                NotificationId = t.NotificationId, QueuedId = t.QueuedId, RegistrationId = t.RegistrationId, SequenceNr = t.SequenceNr, Channel = t.Channel,
                State = t.State, Scheduled = t.Scheduled, SentTimestamp = t.SentTimestamp, Operation = t.Operation, Details = t.Details
            };

        private static NotificationDetails Details(Sent n) =>
            new NotificationDetails
            {
                Id = n.Id,
                CId = n.CompanyId,
                AppKey = n.AppKey,
                UserId = n.UserId,
                UserName = n.UserName,
                Subject = n.Subject,
                Body = n.Body,
                CreatedTimestamp = n.Created,
                ExpiredTimestamp = n.Created.AddSeconds(n.TimeSpan),
                ExpirationTimeout = TimeSpan.FromSeconds(n.TimeSpan),
                Options = string.Join(";", n.Buttons.Select(b => b.Text + (b.IsDefault ? "*" : ""))),
                State = n.State.ToString(),
                ConfirmedBy = n.ConfirmedBy,
                ConfirmedWith = n.ConfirmedWith,
                ConfirmedTimestamp = n.ConfirmedAt
            };

        private static List<(string Text, bool IsDefault)> ParseButtons(string buttons)
        {
            var list = (buttons ?? "").Split(';').Select(b => b.Trim()).Where(b => b.Length > 0)
                                      .Select(b => b.EndsWith("*") ? (b.TrimEnd('*').Trim(), true) : (b, false)).ToList();
            if (list.Any(b => b.Item1.Length == 0 || b.Item1.Contains('\'') || b.Item1.Contains('\n')))
                throw new ArgumentException("A button's text must not be empty nor hold ' or a line break.");
            return list;
        }

        private static int CheckPriority(int priority) =>
            priority >= 1 && priority <= 4 ? priority : throw new ArgumentException("The priority is 1 (critical) to 4 (low).");

        private Sent Find(Guid id) =>
            _notifications.TryGetValue(id, out var sent) ? sent : throw new KeyNotFoundException($"No notification {id}.");

        private Recipient FindRecipient(Guid registrationId, int sequenceNr) =>
            _devices.TryGetValue(registrationId, out var device) && device.BySequence.TryGetValue(sequenceNr, out var recipient) ? recipient : null;

        private Device DeviceOf(Guid registrationId)
        {
            if (!_devices.TryGetValue(registrationId, out var device))
                _devices[registrationId] = device = new Device();
            return device;
        }

        private sealed class Sent
        {
            public Guid Id;
            public string CompanyId, AppKey, UserName, Subject, Body, ConfirmedWith, ConfirmedBy;
            public Guid UserId;
            public int Priority, TimeSpan;
            public List<(string Text, bool IsDefault)> Buttons;
            public DateTime Created;
            public DateTime? ConfirmedAt;
            public NotificationState State;
            public readonly List<Recipient> Recipients = new List<Recipient>();
        }

        private sealed class Recipient
        {
            public Guid Id, RegistrationId;
            public Sent Notification;
            public int SequenceNr;
            public DateTime? ConfirmedAt;
            public string ConfirmedWith, ConfirmationChannel;
            public readonly List<NotificationTraceInfo> Trace = new List<NotificationTraceInfo>();
        }

        private sealed class Device
        {
            public int LastSequence;
            public readonly Dictionary<int, Recipient> BySequence = new Dictionary<int, Recipient>();
            public readonly List<Queued> Queue = new List<Queued>();
        }

        private sealed class Queued
        {
            public long Order;
            public string Raw;
            public Recipient Recipient;
            public NotificationTraceInfo Trace;
        }
    }
}

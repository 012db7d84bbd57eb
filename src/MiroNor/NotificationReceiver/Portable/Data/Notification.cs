using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.NotificationReceiver.Portable.Resources;
using Newtonsoft.Json;

namespace MiroNor.NotificationReceiver.Portable.Data
{
    /// <summary>
    /// A notification as stored on the device (table "Notifications").
    /// </summary>
    [SQLite.Table("Notifications")]
    public class Notification : INotification
    {
        /// <summary>
        /// The id of the "registration or Wi-Fi lost" alert (a system notification, never stored).
        /// </summary>
        public static readonly Guid RegistrationLostNotificationId = new Guid("C87D95EB-B85D-4CFF-9CCA-0D897EBD3747");

        /// <summary>
        /// At most 9 digits, so int.Parse can never overflow: 999,999,999 is below int.MaxValue,
        /// 2,147,483,647. A button's text cannot contain a quote character.
        /// </summary>
        private static readonly Regex RawMessage = new Regex(@"^N(?<seq>\d{1,9})(?<type>[AUD]?)(?<buttons>(?:'[^']+'\*?)*)$", RegexOptions.CultureInvariant);
        /// <summary>
        /// Run only on the buttons group already checked by RawMessage, so every match here is a
        /// whole button.
        /// </summary>
        private static readonly Regex RawButton = new Regex(@"'(?<text>[^']+)'(?<default>\*?)", RegexOptions.CultureInvariant);

        private DateTime _receivedAt;
        private DateTime? _repliedAt;
        /// <summary>
        /// Never null. Both setters fall back to an empty list.
        /// </summary>
        private List<string> _buttons = new List<string>();

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public int SequenceNumber { get; set; }

        public Guid? MessageId { get; set; }

        public DateTime ReceivedAt
        {
            get => _receivedAt;
            set => _receivedAt = value.EnsureUtc();
        }

        public string Sender { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }

        public int Priority { get; set; }

        [SQLite.Ignore]
        public IEnumerable<string> Buttons
        {
            get => _buttons;
            // The sequence is copied, so later changes to the caller's collection do not reach the
            // stored buttons.
            set => _buttons = value?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// The column behind <see cref="Buttons"/>: a JSON array of the button texts.
        /// </summary>
        [SQLite.Column("Buttons")]
        public string ButtonsValue
        {
            get => JsonConvert.SerializeObject(_buttons);
            // An empty column, or the JSON text "null", reads back as an empty list.
            set => _buttons = (string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject<List<string>>(value)) ?? new List<string>();
        }

        public string DefaultButton { get; set; }

        public string RepliedWith { get; set; }

        public DateTime? RepliedAt
        {
            get => _repliedAt;
            set => _repliedAt = value.EnsureUtc();
        }

        public TimeSpan ExpireTimeout { get; set; }

        public ReplyState ReplyState { get; set; }

        public ProcessingType ProcessingType { get; set; }

        public bool IsCompleted { get; set; }

        public string OriginalMessage { get; set; }

        /// <summary>
        /// Parses a raw notification message, as queued by the MessageCentre or sent to a receiver.
        /// The raw message carries what the device needs before the acknowledgement
        /// (POST {registrationId}/ack with the raw message) supplies subject, body, priority and expiry.
        /// <code>
        /// message = "N" sequence [type] *button
        /// sequence = 1*9DIGIT                    ; the sequence number, written as in the reply: at least 3 digits ("{seq:000}")
        /// type     = "A" / "U" / "D"             ; Add (the default when absent), Update, Delete
        /// button   = "'" 1*text "'" ["*"]        ; a button's text; "*" marks the default button
        /// text     = any character except "'"
        /// </code>
        /// The default button (sent as the reply when the notification expires) is the first one marked "*",
        /// or the first button when none is marked. Leading and trailing white space of the message is ignored.
        /// Example: <c>N007A'Accept'*'Reject'</c> adds notification 7 with the buttons "Accept" (default) and "Reject";
        /// pressing "Reject" replies <c>N007'Reject'</c>. <c>N007D</c> deletes it.
        /// </summary>
        /// <param name="raw">The raw message.</param>
        /// <param name="sender">The name of the receiver that brought it.</param>
        /// <returns>A new notification received now, or null when <paramref name="raw"/> does not follow the format.</returns>
        [CanBeNull]
        public static Notification New([CanBeNull] string raw, string sender)
        {
            // OriginalMessage keeps the trimmed text, and this is the text that is later
            // acknowledged.
            var match = raw == null ? null : RawMessage.Match(raw.Trim());
            if (match == null || !match.Success)
                return null;

            var buttons = RawButton.Matches(match.Groups["buttons"].Value).Cast<Match>().ToList();
            // For "N12'A''B'*" the default is "B". For "N12'A''B'" it is "A". Without buttons it
            // is null.
            var defaultButton = buttons.FirstOrDefault(b => b.Groups["default"].Value.Length > 0) ?? buttons.FirstOrDefault();

            // Subject, Message, Priority and ExpireTimeout stay at their defaults until the
            // acknowledgement fills them in.
            return new Notification
            {
                Id = Guid.NewGuid(),
                SequenceNumber = int.Parse(match.Groups["seq"].Value),
                ProcessingType = match.Groups["type"].Value == "U" ? ProcessingType.Update : match.Groups["type"].Value == "D" ? ProcessingType.Delete : ProcessingType.Add,
                Buttons = buttons.Select(b => b.Groups["text"].Value),
                DefaultButton = defaultButton?.Groups["text"].Value,
                ReceivedAt = DateTime.UtcNow,
                Sender = sender,
                OriginalMessage = match.Value
            };
        }

        /// <summary>
        /// A notification that is not stored: the "registration or Wi-Fi lost" alert for
        /// <see cref="RegistrationLostNotificationId"/> (critical, no buttons, shown for up to an hour), otherwise an empty one.
        /// </summary>
        [NotNull]
        public static Notification New(Guid id)
        {
            // Any other id yields a notification with no subject, priority 0 and a zero
            // ExpireTimeout.
            var notification = new Notification { Id = id, ReceivedAt = DateTime.UtcNow };
            if (id == RegistrationLostNotificationId)
            {
                notification.Priority = Data.Priority.Critical;
                notification.Subject = Strings.Header_RegistrationOrWiFiLostWarning;
                notification.Message = string.Empty;
                notification.ExpireTimeout = TimeSpan.FromHours(1);
            }
            return notification;
        }
    }
}

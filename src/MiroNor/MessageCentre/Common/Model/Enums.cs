/*
 * Declares enums for the kinds of notification change, notification state, receiver channels and
 * per-recipient delivery outcome.
 */
using System;

namespace MiroNor.MessageCentre.Common.Model
{
    public enum NotificationType
    {
        None = 0,
        Add,
        Update,
        Delete
    }

    [Flags]
    public enum NotificationState
    {
        Received = 0x0001,
        Queued = 0x0002,
        Sent = 0x0004,
        SendFailed = 0x0008,
        Confirmed = 0x0010,
        Updated = 0x0020,
        Canceled = 0x0040,
        Deleted = 0x0080,
        Acknowledged = 0x0100
    }

    /// <summary>
    /// Flag values combine with bitwise OR, so Polling | Pns gives 5 and means both receiver types.
    /// </summary>
    [Flags]
    public enum ReceiverTypes
    {
        None = 0,
        Polling = 1,
        Socket = 2,
        Pns = 4,
        Sms = 8
    }

    public enum NotificationDeliveryState
    {
        Pending = 0,
        Sent = 1,
        Failed = 2,
        Cancelled = 3
    }
}

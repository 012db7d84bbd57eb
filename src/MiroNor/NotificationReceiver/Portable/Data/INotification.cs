/*
 * Declares the contract for a notification record, plus two enums used by it. Most members can be
 * read and written, but Id, DefaultButton, ProcessingType and OriginalMessage are get-only, so
 * callers can only read them through this interface.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.NotificationReceiver.Portable.Data
{
    public interface INotification
    {
        Guid Id { get; }

        int SequenceNumber { get; set; }

        /// <summary>
        /// Nullable, so a notification may carry no MessageId, and callers must handle null.
        /// </summary>
        Guid? MessageId { get; set; }

        DateTime ReceivedAt { get; set; }

        string Sender { get; set; }

        string Subject { get; set; }

        string Message { get; set; }

        int Priority { get; set; }

        IEnumerable<string> Buttons { get; set; }

        string DefaultButton { get; }

        string RepliedWith { get; set; }

        /// <summary>
        /// Nullable, unlike ReceivedAt, so null is a valid value here.
        /// </summary>
        DateTime? RepliedAt { get; set; }

        TimeSpan ExpireTimeout { get; set; }

        ReplyState ReplyState { get; set; }

        ProcessingType ProcessingType { get; }

        bool IsCompleted { get; set; }

        string OriginalMessage { get; }
    }

    /// <summary>
    /// None is listed first, so it has value 0 and is the default of an unassigned ProcessingType.
    /// </summary>
    public enum ProcessingType
    {
        None,
        Add,
        Update,
        Delete
    }

    /// <summary>
    /// None is likewise 0, so it is the default ReplyState.
    /// </summary>
    public enum ReplyState
    {
        None,
        Sending,
        Sent,
        SendingFailed,
        Delivered,
        DeliveringFailed,
        Provided
    }
}

/*
 * Mutable notification data holder whose Type always mirrors Id, so setting Id also changes the
 * Type that channels key it by.
 */
using System;

namespace MiroNor.Common.Notification
{
    public sealed class Notification : INotification
    {
        public Guid Type => Id;
        public Guid Id { get; set; }
        public string CollapseKey { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Severity Severity { get; set; }

        public INotificationSound Sound { get; set; }
        public NotificationOptions Options { get; set; }
    }
}

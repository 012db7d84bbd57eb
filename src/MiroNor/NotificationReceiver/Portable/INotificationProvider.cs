using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.NotificationReceiver.Portable.Communication;
using MiroNor.NotificationReceiver.Portable.Data;

namespace MiroNor.NotificationReceiver.Portable
{
    /// <summary>
    /// Stores the notifications the receivers bring, acknowledges them and replies through the senders.
    /// </summary>
    public interface INotificationProvider
    {
        event Action<INotification> NotificationReceived;

        event Action<INotification> NotificationUpdated;

        event Action<INotification> NotificationDismissed;

        event Action NotificationListUpdated;

        /// <summary>
        /// Newest first. Each call also starts a sweep that sends the default reply for expired
        /// active notifications.
        /// </summary>
        Task<IEnumerable<INotification>> GetAsync();

        Task<INotification> GetAsync(Guid id);

        Task ClearCompletedAsync();

        Task ClearAsync();

        /// <returns>The completed notification, or null when it is unknown or was already completed.</returns>
        Task<INotification> SendReplyAsync(Guid notificationId, string replyWith);

        /// <summary>
        /// Replies every new notification with <paramref name="replyOption"/> (default "Auto reply") until <see cref="StopAutoReply"/>.
        /// </summary>
        void AutoReply(string replyOption = null);

        void StopAutoReply();

        /// <summary>
        /// Stops the provider, swaps the receivers, and starts again only if it was running before.
        /// </summary>
        Task SetReceivers([NotNull] IEnumerable<INotificationReceiver> receivers);

        IEnumerable<INotificationReceiver> GetReceivers();

        void SetSenders([NotNull] IEnumerable<INotificationSender> senders);

        /// <summary>
        /// Calling Start again while running does nothing.
        /// </summary>
        Task Start();

        Task Stop();

        /// <summary>
        /// Retries completed, unexpired notifications whose reply has not been Sent, Delivered or
        /// Provided.
        /// </summary>
        Task ResendUndeliveredNotificationsAsync();
    }
}

/*
 * Asynchronous access to the notifications stored on the device: lookups by id, message id or
 * sequence number, lists of active and completed notifications, add, update and delete calls that
 * report their result as a bool, and bulk clearing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiroNor.NotificationReceiver.Portable.Data
{
    /// <summary>
    /// The local store of <see cref="Notification"/>s.
    /// </summary>
    public interface IDataProvider
    {
        Task<IEnumerable<INotification>> GetNotificationsAsync();

        /// <summary>
        /// Takes a sequence number and returns a collection, so more than one stored notification
        /// can carry the same number.
        /// </summary>
        Task<IEnumerable<INotification>> GetNotificationsAsync(int sequenceNumber);

        Task<INotification> GetNotificationAsync(Guid id);

        Task<INotification> GetNotificationByMessageIdAsync(Guid messageId);

        Task<IEnumerable<INotification>> GetActiveNotificationsAsync();

        Task<IEnumerable<INotification>> GetCompletedNotificationsAsync();

        Task<bool> TryAddNotificationAsync(INotification notification);

        Task<bool> TryUpdateNotificationAsync(INotification notification);

        Task<bool> TryDeleteNotificationAsync(Guid id);

        Task ClearCompletedAsync();

        Task ClearAsync();
    }
}

/*
 * Declares the asynchronous contract for fetching queued notifications, acknowledging one and
 * replying to one.
 */
using MiroNor.MessageCentre.Common.Models;
using MiroNor.NotificationReceiver.Portable.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiroNor.NotificationReceiver.Portable.Services
{
    public interface INotificationService
    {
        /// <summary>
        /// The tuple pairs the fetched batch with a flag for whether more notifications remain.
        /// </summary>
        Task<(IEnumerable<INotification> notifications, bool hasRemainingNotifications)> FetchNotificationQueue();

        Task<AcknowledgeResponse> AcknowledgeNotification(string message);

        Task<bool> ReplyNotification(string message);
    }
}

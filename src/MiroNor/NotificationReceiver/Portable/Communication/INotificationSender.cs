using System.Threading.Tasks;
using MiroNor.NotificationReceiver.Portable.Data;

namespace MiroNor.NotificationReceiver.Portable.Communication
{
    /// <summary>
    /// A channel that delivers the reply of a notification.
    /// </summary>
    public interface INotificationSender
    {
        /// <summary>
        /// The result tells whether the reply was delivered.
        /// </summary>
        Task<ReplyState> Send(INotification notification);
    }
}

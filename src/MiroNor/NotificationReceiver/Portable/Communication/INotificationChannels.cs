using System.Collections.Generic;

namespace MiroNor.NotificationReceiver.Portable.Communication
{
    /// <summary>
    /// The receivers and senders the settings allow.
    /// </summary>
    public interface INotificationChannels
    {
        /// <summary>
        /// NotificationChannels builds new instances on each call.
        /// </summary>
        IEnumerable<INotificationReceiver> GetReceivers();

        IEnumerable<INotificationSender> GetSenders();
    }
}

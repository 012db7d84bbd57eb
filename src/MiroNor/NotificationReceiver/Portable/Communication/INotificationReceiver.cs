using System;
using System.Threading.Tasks;
using MiroNor.NotificationReceiver.Portable.Data;

namespace MiroNor.NotificationReceiver.Portable.Communication
{
    /// <summary>
    /// A channel that brings notifications to the device (polling, socket, push, SMS).
    /// </summary>
    public interface INotificationReceiver
    {
        /// <summary>
        /// Raised for every raw message received and parsed (see <see cref="Notification.New(string, string)"/>).
        /// </summary>
        event Func<INotification, Task> NotificationReceived;

        /// <summary>
        /// Starts delivering NotificationReceived events.
        /// </summary>
        void Start();

        void Stop();
    }
}

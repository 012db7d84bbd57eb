namespace MiroNor.NotificationReceiver.Portable.Communication
{
    /// <summary>
    /// A receiver that listens on a TCP port of the device.
    /// </summary>
    public interface ISocketNotificationReceiver : INotificationReceiver
    {
        /// <summary>
        /// Set by the receiver. The app state reports it as an Int32.
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Closed and Open count as an available port.
        /// </summary>
        SocketState State { get; }
    }
}

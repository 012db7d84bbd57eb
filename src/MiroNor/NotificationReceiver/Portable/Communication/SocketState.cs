namespace MiroNor.NotificationReceiver.Portable.Communication
{
    /// <summary>
    /// The state of a socket receiver's port; <see cref="Closed"/> and <see cref="Open"/> mean the port is available.
    /// </summary>
    public enum SocketState
    {
        Closed,
        /// <summary>
        /// Only set while Start holds the lock and is binding the port.
        /// </summary>
        Opening,
        Open,
        /// <summary>
        /// The port could not be bound. Start may be called again.
        /// </summary>
        Failed
    }
}

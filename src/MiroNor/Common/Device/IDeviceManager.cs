namespace MiroNor.Common.Device
{
    /// <summary>
    /// Facts about the device the application runs on.
    /// </summary>
    public interface IDeviceManager
    {
        /// <summary>
        /// Gets the id of the device.
        /// </summary>
        string GetId();

        /// <summary>
        /// Gets the display name of the device (e.g. manufacturer and model).
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The platform the application runs on.
        /// </summary>
        OperatingSystems Platform { get; }

        /// <summary>
        /// The kind of network currently connected; None when there is no connection.
        /// </summary>
        NetworkType GetConnectedNetworkType();
    }
}

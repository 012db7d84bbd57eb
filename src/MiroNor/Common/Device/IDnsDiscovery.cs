namespace MiroNor.Common.Device
{
    /// <summary>
    /// Looks names up in the DNS of the network the device is in.
    /// </summary>
    public interface IDnsDiscovery
    {
        /// <summary>
        /// Gets the fully qualified host name of the given name, or null if it cannot be found.
        /// </summary>
        string GetHostName(string name);
    }
}

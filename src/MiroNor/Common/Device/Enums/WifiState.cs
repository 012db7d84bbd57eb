/*
 * Lists Wi-Fi states; Unknown comes first, so it is the default value.
 */
namespace MiroNor.Common.Device.Enums
{
    public enum WifiState
    {
        Unknown,
        Disconnected,
        Connected
    }
}

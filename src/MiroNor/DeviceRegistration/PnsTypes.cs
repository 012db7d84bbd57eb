/*
 * String constants naming push message types; Ping keys the registrar's receiver subscription.
 */
namespace MiroNor.DeviceRegistration;

public sealed class PnsTypes
{
    public const string LocalNotification = "localNotification";
    public const string Ping = "ping";
}

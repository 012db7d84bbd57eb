/*
 * Notification ids generated anew at each process start, so they only match within one run.
 */
using System;

namespace MiroNor.DeviceRegistration.Portable
{
    public static class NotificationTypes
    {
        public static readonly Guid RegistrationLostConnection = Guid.NewGuid();
        public static readonly Guid WiFiLostConnection = Guid.NewGuid();
    }
}

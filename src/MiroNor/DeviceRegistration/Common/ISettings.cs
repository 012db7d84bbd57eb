/*
 * Declares the settings that registration code reads on top of the shared app settings: the
 * device's registration identity and token, the registration endpoint and its timing, and which
 * connections to monitor.
 */
using System;
using MiroNor.Common.Configuration;

namespace MiroNor.DeviceRegistration.Common
{
    [Flags]
    public enum ConnectionMonitoring
    {
        None = 0,
        WiFi = 1,
        Registration = 2,
        /// <summary>
        /// Because this is a flags enum, this value is 3, the bitwise union of WiFi (1) and
        /// Registration (2).
        /// </summary>
        WiFiAndRegistration = WiFi | Registration
    }

    public interface ISettings : IAppSettings
    {
        Guid RegistrationId { get; }
        string RegistrationToken { get; }

        string RegistrationUri { get; }
        TimeSpan RegistrationInterval { get; }
        TimeSpan LostRegistrationRestoreInterval { get; }
        int MaximumRegistrationAttempts { get; }

        ConnectionMonitoring ConnectionMonitoring { get; }
        TimeSpan WifiDisconnectionTimeout { get; }
    }
}

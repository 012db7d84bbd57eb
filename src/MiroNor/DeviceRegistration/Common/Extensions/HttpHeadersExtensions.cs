/*
 * Reads and writes the device registration token carried in the DeviceRegistration header. It can
 * read the token from typed HttpHeaders or from a NameValueCollection of headers, or set it on an
 * HttpClient's default request headers so every later request from that client carries it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MiroNor.DeviceRegistration.Common.Extensions
{
    public static class HttpHeadersExtensions
    {
        public const string DeviceRegistrationTokenHeaderName = "DeviceRegistration";

        public const string DeviceRegistrationIdHeaderName = "X-NbDeviceRegistrationId";
        public const string DeviceIdHeaderName = "X-NbDeviceId";
        
        public static string GetRegistrationToken(this HttpHeaders headers)
        {
            if (!headers.TryGetValues(DeviceRegistrationTokenHeaderName, out IEnumerable<string> deviceRegistrationTokenValues))
                return null;

            // When the header has several values, only the first is returned.
            return deviceRegistrationTokenValues.FirstOrDefault();
        }

        public static bool TryGetRegistrationToken(this NameValueCollection headers, out string registrationToken)
        {
            registrationToken = headers[DeviceRegistrationTokenHeaderName];

            // The indexer gives null for a missing key, so an absent token and a blank token both
            // return false.
            return !string.IsNullOrWhiteSpace(registrationToken);
        }

        public static void AddDeviceRegistration(this HttpClient client, string deviceRegistrationToken)
        {
            // An existing token is removed first because Add appends a value rather than replacing
            // it, which would leave the header with two tokens.
            if (client.DefaultRequestHeaders.Contains(DeviceRegistrationTokenHeaderName))
                client.DefaultRequestHeaders.Remove(DeviceRegistrationTokenHeaderName);

            client.DefaultRequestHeaders.Add(DeviceRegistrationTokenHeaderName, deviceRegistrationToken);
        }
    }
}

#nullable enable
using System;
using Java.Net;

namespace MiroNor.Common.Droid.Device
{
    public partial class WifiManager
    {
        /// <summary>
        /// Gets the address of the Wi-Fi connection in the given family (<see cref="Inet4Address"/> or <see cref="Inet6Address"/>).
        /// </summary>
        /// <typeparam name="TInet">The address family.</typeparam>
        /// <returns>The address as text, or <see langword="null"/> when not connected or the connection has no address of that family.</returns>
        private string? GetIpAddress<TInet>() where TInet : InetAddress
        {
            // A missing manager or connection info gives 0, handled the same as no address.
            var ipAddress = _wifiManager?.ConnectionInfo?.IpAddress ?? 0;
            if (ipAddress == 0)
            {
                return null;
            }

            // The connection info holds the IPv4 address in network order read as a little-endian int.
            var address = InetAddress.GetByAddress(BitConverter.GetBytes(ipAddress));
            // Four bytes always give an Inet4Address, so only the IPv4 request returns text.
            return address is TInet ? address.HostAddress : null;
        }
    }
}

/*
 * Builds a WiFiLocation from the networks visible in a scan. It attaches IP addresses to the
 * access point the device is connected to. Any failure, or an empty scan, gives null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Location;

namespace MiroNor.Common.Extensions
{
    public static class WifiManagerExtensions
    {
        public static async Task<WiFiLocation> GetLocationAsync(this IWifiManager wifiManager, TimeSpan timeout)
        {
            try
            {
                // Connection info is read only while connected, so no IP addresses are attached
                // otherwise.
                var wifiConnectionInfo = wifiManager.GetState() == WifiState.Connected ? wifiManager.GetConnectionInfo() : null;
                var availableNetworks = await wifiManager.GetAvailableNetworks(timeout);
                var spots = new List<WiFiSpot>();
                foreach (var wifiNetworkInfo in availableNetworks)
                {
                    string ipv4 = null, ipv6 = null;
                    // Both SSID and BSSID must match before the connection's IPv4 and IPv6 are
                    // copied onto this spot.
                    if (wifiConnectionInfo?.SSID == wifiNetworkInfo.SSID)
                    {
                        if (wifiConnectionInfo?.BSSID == wifiNetworkInfo.BSSID)
                        {
                            ipv4 = wifiConnectionInfo?.IPv4;
                            ipv6 = wifiConnectionInfo?.IPv6;
                            wifiConnectionInfo = null; // reset not to include the same value multiple times
                        }

                    }
                    // A blank SSID is stored as "No_SSID". A signal strength of zero or less is
                    // stored as null rather than as a number.
                    spots.Add(new WiFiSpot(
                        !string.IsNullOrWhiteSpace(wifiNetworkInfo.SSID) ? wifiNetworkInfo.SSID : "No_SSID",
                        wifiNetworkInfo.BSSID,
                        wifiNetworkInfo.SignalStrength > 0 ? (decimal)wifiNetworkInfo.SignalStrength : (decimal?)null,
                        ipv4,
                        ipv6));
                }

                // An empty scan gives null rather than a location with no spots.
                return spots.Count == 0 ? null : new WiFiLocation(spots);
            }
            catch
            {
                return null;
            }
        }
    }
}

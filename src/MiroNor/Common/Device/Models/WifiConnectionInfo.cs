/*
 * Plain data holders for a Wi-Fi network's identifiers and signal strength, the connected variant
 * adding its IPv4 and IPv6 addresses.
 */
using System;

namespace MiroNor.Common.Device.Models
{
    public class WifiNetworkInfo
    {
        public String SSID { get; set; }
        public String BSSID { get; set; }
        public double SignalStrength { get; set; }
    }

    public class WifiConnectionInfo : WifiNetworkInfo
    {
        public String IPv4 { get; set; }
        public String IPv6 { get; set; }
    }
}

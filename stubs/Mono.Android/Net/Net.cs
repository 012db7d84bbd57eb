// Stand-in for Android.Net and Android.Net.Wifi (Mono.Android): URIs, and a Wi-Fi that the device switches
// (AndroidRuntime.SetWifi): while on it is connected to one network with the address the device gives, and
// connectivity changes are broadcast as Android does (CONNECTIVITY_CHANGE with the network type, sticky).
using System;
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.Content;

namespace Android.Net
{
    /// <summary>An immutable URI reference.</summary>
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) => _text = text;

        public string Scheme => _text.IndexOf(':') is var i and > 0 ? _text.Substring(0, i) : null;

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + System.Uri.EscapeDataString(ssp ?? string.Empty) + (fragment == null ? "" : "#" + System.Uri.EscapeDataString(fragment)));

        public override string ToString() => _text;

        public override bool Equals(object obj) => obj is Uri other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Wimax = 6,
        Ethernet = 9,
    }

    /// <summary>The state of a network.</summary>
    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) => Type = type;

        public bool IsConnected => true;

        public ConnectivityType Type { get; }
    }

    /// <summary>The state of network connectivity: the Wi-Fi, when connected.</summary>
    public sealed class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        internal ConnectivityManager() { }

        public NetworkInfo ActiveNetworkInfo =>
            ((Wifi.WifiManager)AndroidRuntime.GetSystemService(Context.WifiService)).IsConnected ? new NetworkInfo(ConnectivityType.Wifi) : null;
    }
}

namespace Android.Net.Wifi
{
    /// <summary>The connection of the Wi-Fi.</summary>
    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(int ipAddress, string ssid, string bssid, int rssi)
        {
            IpAddress = ipAddress;
            SSID = ssid;
            BSSID = bssid;
            Rssi = rssi;
        }

        /// <summary>The IPv4 address in network order read as a little-endian int (0 when not connected).</summary>
        public int IpAddress { get; }

        public string SSID { get; }

        public string BSSID { get; }

        public int Rssi { get; }

        public string MacAddress => "02:00:00:00:00:00";
    }

    /// <summary>A network found by a scan.</summary>
    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(string ssid, string bssid, int level)
        {
            Ssid = ssid;
            Bssid = bssid;
            Level = level;
        }

        public string Ssid { get; }

        public string Bssid { get; }

        public int Level { get; }
    }

    /// <summary>The Wi-Fi of the device.</summary>
    public sealed class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";

        private const string Bssid = "02:4d:69:72:6f:4e";
        private const int Rssi = -55;

        private bool _enabled = true;
        private string _ssid = "MiroNor-WiFi";
        private IPAddress _address = IPAddress.Loopback;

        // CONNECTIVITY_CHANGE is sticky: a receiver registered later learns the state at once, as on Android.
        internal WifiManager() => AndroidRuntime.Broadcasts.Stick(ConnectivityChange());

        public bool IsWifiEnabled => _enabled;

        internal bool IsConnected => _enabled;

        public WifiInfo ConnectionInfo => _enabled
            ? new WifiInfo(BitConverter.ToInt32(_address.GetAddressBytes(), 0), "\"" + _ssid + "\"", Bssid, Rssi)
            : new WifiInfo(0, "<unknown ssid>", null, -127);

        public IList<ScanResult> ScanResults => _enabled ? new List<ScanResult> { new ScanResult(_ssid, Bssid, Rssi) } : new List<ScanResult>();

        public static int CalculateSignalLevel(int rssi, int numLevels)
        {
            const int min = -100, max = -55;
            if (rssi <= min) return 0;
            if (rssi >= max) return numLevels - 1;
            return (int)((float)(rssi - min) * (numLevels - 1) / (max - min));
        }

        public bool StartScan()
        {
            if (!_enabled) return false;
            Application.Context?.SendBroadcast(new Intent(ScanResultsAvailableAction));
            return true;
        }

        /// <summary>Switches the Wi-Fi (host: the device) and broadcasts the connectivity change.</summary>
        internal void Set(bool connected, string ssid, IPAddress address)
        {
            _enabled = connected;
            _ssid = ssid ?? _ssid;
            _address = address ?? _address;
            if (Application.Context != null) AndroidRuntime.Broadcasts.SendSticky(Application.Context, ConnectivityChange());
        }

        private Intent ConnectivityChange() => new Intent(ConnectivityManager.ConnectivityAction)
            .PutExtra("networkType", (int)ConnectivityType.Wifi)
            .PutExtra("noConnectivity", !_enabled);
    }
}

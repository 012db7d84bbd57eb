// Stands in for Xamarin.Essentials.Connectivity (the package is not served for .NET): the kinds of the network
// interfaces that are up and the reach of the network, read from System.Net.NetworkInformation; ConnectivityChanged
// fires when NetworkChange reports a change that alters either.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    /// <summary>The kind of a network connection.</summary>
    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4,
    }

    /// <summary>How far the network reaches.</summary>
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    /// <summary>The connectivity after a change.</summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

        public override string ToString() =>
            $"{nameof(NetworkAccess)}: {NetworkAccess}, {nameof(ConnectionProfiles)}: [{string.Join(", ", ConnectionProfiles)}]";
    }

    /// <summary>The network connections of the device.</summary>
    public static class Connectivity
    {
        private static readonly object Sync = new object();
        private static EventHandler<ConnectivityChangedEventArgs> _changed;
        private static ConnectivityChangedEventArgs _last;

        /// <summary>Gets the reach of the network: Internet when an active connection has a gateway, Local when
        /// the active connections have none, None when no connection is up.</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var active = ActiveInterfaces().ToList();
                if (active.Count == 0)
                    return NetworkAccess.None;
                return active.Any(i => i.GetIPProperties().GatewayAddresses.Count > 0) ? NetworkAccess.Internet : NetworkAccess.Local;
            }
        }

        /// <summary>Raised when the network access or the kinds of the active connections change.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (Sync)
                {
                    if (_changed == null)
                    {
                        _last = Read();
                        NetworkChange.NetworkAddressChanged += OnNetworkChanged;
                        NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
                    }
                    _changed += value;
                }
            }
            remove
            {
                lock (Sync)
                {
                    _changed -= value;
                    if (_changed == null)
                    {
                        NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
                        NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
                    }
                }
            }
        }

        /// <summary>Gets the kinds of the active connections (loopback and tunnels left out), each once.</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            ActiveInterfaces()
                .Select(i => ToProfile(i.NetworkInterfaceType).Value)
                .Distinct()
                .ToList();

        private static IEnumerable<NetworkInterface> ActiveInterfaces() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up && ToProfile(i.NetworkInterfaceType) != null);

        private static ConnectivityChangedEventArgs Read() => new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles);

        private static void OnNetworkChanged(object sender, EventArgs e)
        {
            var current = Read();
            EventHandler<ConnectivityChangedEventArgs> handler;
            lock (Sync)
            {
                handler = _changed;
                if (handler == null || (_last != null && current.NetworkAccess == _last.NetworkAccess
                        && current.ConnectionProfiles.SequenceEqual(_last.ConnectionProfiles)))
                    return;
                _last = current;
            }
            handler(null, current);
        }

        private static ConnectionProfile? ToProfile(NetworkInterfaceType type)
        {
            switch (type)
            {
                case NetworkInterfaceType.Loopback:
                case NetworkInterfaceType.Tunnel:
                    return null;
                case NetworkInterfaceType.Wireless80211:
                    return ConnectionProfile.WiFi;
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Ethernet3Megabit:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.GigabitEthernet:
                    return ConnectionProfile.Ethernet;
                case NetworkInterfaceType.Ppp:
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2:
                    return ConnectionProfile.Cellular;
                default:
                    return ConnectionProfile.Unknown;
            }
        }
    }
}

/*
 * Produces candidate settings URIs for a logon domain, falling back on a domain found by DNS
 * discovery when the device is on Wi-Fi or a mobile network. It wraps a SettingsUriResolver that
 * holds the domain and fixed server and builds the actual URIs, and the property setters keep that
 * inner resolver in sync.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;

namespace MiroNor.Common.Configuration
{
    public sealed class LocalNetworkSettingsUriResolver : ISettingsUriResolver
    {
        private readonly SettingsUriResolver _default;
        private readonly IDeviceManager _deviceManager;
        private readonly IDnsDiscovery _dnsDiscovery;

        private string _logonDomain;
        private string _fixedServer;

        public LocalNetworkSettingsUriResolver([NotNull] IDeviceManager deviceManager, [NotNull] IDnsDiscovery dnsDiscovery, [NotNull] string domain, [CanBeNull] string server = default)
        {
            _deviceManager = deviceManager;
            _dnsDiscovery = dnsDiscovery;
            LogonDomain = domain;
            Server = server;
            // The setters ran above while _default was still null, so the inner resolver receives
            // the values through its constructor instead.
            _default = new SettingsUriResolver(LogonDomain, Server);
        }

        public string LogonDomain
        {
            get { return _logonDomain; }
            private set
            {
                _logonDomain = value;
                if (_default != null) _default.LogonDomain = _logonDomain;
            }
        }

        public string Server
        {
            get { return _fixedServer; }
            private set
            {
                _fixedServer = value;
                if (_default != null) _default.Server = _fixedServer;
            }
        }

        /// <summary>
        /// Runs lazily: the network check and discovery happen each time the sequence is
        /// enumerated, not when GetUris is called.
        /// </summary>
        public IEnumerable<Uri> GetUris()
        {
            string discoveredDomain = null;

            NetworkType networkType = _deviceManager.GetConnectedNetworkType();
            if (networkType == NetworkType.Wifi || networkType == NetworkType.MobileDevice)
            {
                string discoveredHostname = _dnsDiscovery?.GetHostName("nbdiscover");
                if (!string.IsNullOrWhiteSpace(discoveredHostname))
                {
                    // Drops the first label: for host.corp.example the domain becomes
                    // corp.example; a name without a dot is kept whole because IndexOf returns -1,
                    // making the removal length zero.
                    discoveredDomain = discoveredHostname.Remove(0, discoveredHostname.IndexOf('.') + 1);
                }

            }

            // Without a logon domain and with nothing discovered, the sequence is empty.
            if (string.IsNullOrWhiteSpace(_default.LogonDomain))
            {
                if (string.IsNullOrWhiteSpace(discoveredDomain)) yield break;
                // Written into the inner resolver, so later enumerations keep it even when
                // discovery finds nothing; LogonDomain on this class keeps its own value.
                _default.LogonDomain = discoveredDomain;
            }

            // A fixed server short-circuits the rest: only the inner resolver's own URIs are
            // yielded.
            if (!string.IsNullOrWhiteSpace(_default.Server))
            {
                foreach (Uri item in _default.GetUris())
                    yield return item;

                yield break;
            }

            // Order is logon-domain variants first, then discovered-domain variants, then
            // fallbacks.
            foreach (Uri uri in _default.GetVariantsForDnsName(_default.LogonDomain))
                yield return uri;

            if (!string.IsNullOrWhiteSpace(discoveredDomain))
            {
                foreach (Uri uri in _default.GetVariantsForDnsName(discoveredDomain))
                    yield return uri;
            }

            foreach (Uri uri in _default.GetVariantsForFallback())
                yield return uri;
        }
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace MiroNor.Common.Extensions
{
    /// <summary>
    /// Provides additional functionality for the <see cref="Uri"/> class.
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// Determines whether the specified <see cref="Uri"/> is referring to a loopback address or the local machine.
        /// </summary>
        /// <remarks>
        /// Containers and virtual machines may make the determination not as straight forward as previously expected.
        /// From inside a (docker-) container, loopback addresses and localhost, refer to the container and not the host machine.
        /// To make the determinations correctly, optionally provide the hostname under which the system can be reached in the external network.
        /// (On Windows container, the name of the host is used if no external hostname is given.)
        /// From outside the container, the container's IP addresses are not recognized (but neither is the loopback).
        /// </remarks>
        /// <param name="uri">The URI to determine whether it is referring to the loopback or local machine. May be null.</param>
        /// <param name="externalHostname">The hostname by which the system can be reached by outside entities. If not given the name of the host will be looked up. This is however not always possible or desired.</param>
        public static bool IsLoopback(this Uri uri, string externalHostname = null)
        {
            // A null URI counts as not local rather than throwing.
            if (uri == null)
            {
                return false;
            }
            if (uri.IsLoopback)
            {
                return true;
            }
            // This runs before any DNS work, so a matching external name answers without a lookup.
            // A blank name is ignored rather than compared.
            if (!string.IsNullOrWhiteSpace(externalHostname) && string.Equals(uri.Host, externalHostname, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Both lookups are synchronous and run on every call that gets this far. A failing
            // lookup raises out of this method.
            var openBridgeHostName = Dns.GetHostName();
            var addresses = Dns.GetHostAddresses(openBridgeHostName).ToList();

            switch (uri.HostNameType)
            {
                // Host names are compared only with the machine's own name, ignoring case, and are
                // never resolved to addresses.
                case UriHostNameType.Basic:
                case UriHostNameType.Unknown:
                case UriHostNameType.Dns:
                    return string.Equals(uri.Host, openBridgeHostName, StringComparison.OrdinalIgnoreCase);
                case UriHostNameType.IPv4:
                    foreach (var address in addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork))
                    {
                        if (string.Equals(uri.Host, address.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }

                    return false;
                case UriHostNameType.IPv6:
                    foreach (var address in addresses.Where(a => a.AddressFamily == AddressFamily.InterNetworkV6))
                    {
                        // DnsSafeHost is used because Host keeps the brackets of an IPv6 literal,
                        // e.g. "[fe80::1]", which never equals the address text.
                        if (string.Equals(uri.DnsSafeHost, address.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }

                    return false;

            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Uri"/> is equal to the <see cref="Uri"/> referring to a local service.
        /// </summary>
        /// <param name="uri">The Uri to check whether it is referring to </param>
        /// <param name="localUri">The Uri under which the local service can be reached. The host must be the the local IP, not hostname. The path is being ignored. Mustn't be null.</param>
        /// <returns>true if the specified Uri is the Uri of the local service; otherwise, false.</returns>
        public static bool IsLoopback(this Uri uri, Uri localUri)
        {
            if (uri.Port != localUri.Port) { return false; }
            if (!uri.PathAndQuery.Equals(localUri.PathAndQuery, StringComparison.OrdinalIgnoreCase)) { return false; }
            // The local URI's host serves as the external hostname, so an identical host string
            // matches without the DNS checks.
            if (!IsLoopback(uri, localUri.Host)) { return false; }
            return true;
        }
    }
}

/*
 * Represents a WiFi-based location as a list of access points. Each point is stored in the
 * location data as one field set: SSID and BSSID by position, plus optional signal, ipv4 and ipv6
 * values. One constructor checks and reads an existing LocationInfo and hands Parse to its base.
 * The other builds the field sets from WiFiSpot objects. Both expose Spots ordered from strongest
 * to weakest signal, and implicit conversions move between this class and LocationInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Location
{
    /// <summary>
    /// Information about WiFi-based location.
    /// </summary>
    public sealed class WiFiLocation : Location
    {
        public WiFiLocation(LocationInfo info)
            : base(info, Parse)
        {
            if (info.Type != LocationType.WiFi)
                throw new InvalidOperationException("Location type not applicable.");
            
            // Every field set needs at least its SSID and BSSID entries.
            if (Fields.Length == 0 || Fields.Any(f=>f == null || f.Length < 2))
                throw new InvalidOperationException("Missing mandatory fields.");

            // Spots without a signal value come last, because a null decimal? sorts below every
            // value. Spots of equal strength keep their field order.
            Spots = Fields
                .Select(f => new WiFiSpot(f.Get(null, 0), f.Get(null, 1),
                    f.Get<decimal?>("signal"), f.Get<string>("ipv4"), f.Get<string>("ipv6")))
                .OrderByDescending(b => b.SignalStrength)
                .ToArray();
        }

        /// <summary>
        /// Stamps the current UTC time and writes each spot as five fields in the order SSID,
        /// BSSID, signal, ipv4, ipv6. Spots is then read back from those fields and sorted, rather
        /// than taken from the input.
        /// </summary>
        public WiFiLocation(IEnumerable<WiFiSpot> spots)
            : base(LocationType.WiFi, DateTime.UtcNow, spots.Select(s => new[] { LocationField.Create(s.Ssid), LocationField.Create(s.Bssid),
                LocationField.Create("signal", s.SignalStrength), LocationField.Create("ipv4", s.Ipv4Address), LocationField.Create("ipv6", s.Ipv6Address) }).ToArray())
        {
            Spots = Fields
                .Select(f => new WiFiSpot(f.Get(null, 0), f.Get(null, 1),
                    f.Get<decimal?>("signal"), f.Get<string>("ipv4"), f.Get<string>("ipv6")))
                .OrderByDescending(b => b.SignalStrength)
                .ToArray();
        }

        private static LocationField Parse(string name, string value, int index)
        {
            // Positions 0 and 1 are SSID and BSSID whatever name they carry. A blank value throws
            // ArgumentException with the name as message.
            if (index <= 1)
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException(name);
                return LocationField.Create(value);
            }

            // Unnamed values after the first two are named by position, so index 3 becomes "ipv4"
            // and an unnamed value at index 5 throws.
            if (string.IsNullOrEmpty(name))
            {
                switch (index)
                {
                    case 2: name = "signal"; break;
                    case 3: name = "ipv4"; break;
                    case 4: name = "ipv6"; break;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }

            switch (name)
            {
                // Parsed with the invariant culture, so "-67.5" gives -67.5 under any system
                // culture. A blank value gives null, and non-numeric text throws FormatException.
                case "signal": return LocationField.Create(name,
                    string.IsNullOrWhiteSpace(value) ? (decimal?)null : decimal.Parse(value, CultureInfo.InvariantCulture));
                case "ipv4":
                case "ipv6": return LocationField.Create(name, string.IsNullOrWhiteSpace(value) ? null : value);
            }
            // Names are matched case-sensitively, so "Signal" or any other unknown name ends up
            // here.
            throw new ArgumentException(name);
        }

        public WiFiSpot[] Spots { get; }

        /// <summary>
        /// Null maps to null in both directions. Converting a LocationInfo runs the checking
        /// constructor, so the conversion can throw.
        /// </summary>
        [CanBeNull]
        public static implicit operator LocationInfo([CanBeNull] WiFiLocation location) => location?.Info;

        [CanBeNull]
        public static implicit operator WiFiLocation([CanBeNull] LocationInfo info) => info == null ? null : new WiFiLocation(info);
    }

    /// <summary>
    /// Information about a single WiFi spot.
    /// </summary>
    public class WiFiSpot : IEquatable<WiFiSpot>
    {
        public WiFiSpot(string ssid, string bssid, decimal? signalStrength = null, string ipv4Address = null, string ipv6Address = null)
        {
            Ssid = ssid;
            Bssid = bssid;
            SignalStrength = signalStrength;
            Ipv4Address = ipv4Address;
            Ipv6Address = ipv6Address;
        }

        /// <summary>
        /// SSID of the WiFi
        /// </summary>
        public string Ssid { get; }

        /// <summary>
        /// BSSID of the WiFi
        /// </summary>
        public string Bssid { get; }

        /// <summary>
        /// Strength of the signal
        /// </summary>
        public decimal? SignalStrength { get; }

        /// <summary>
        /// Ipv4 address of the device
        /// </summary>
        public string Ipv4Address { get; }
        /// <summary>
        /// Ipv6 address of the device
        /// </summary>
        public string Ipv6Address { get; }

        /// <summary>
        /// Compares all five values; strings compare ordinally, and two missing signal strengths
        /// count as equal.
        /// </summary>
        public bool Equals(WiFiSpot other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return string.Equals(Ssid, other.Ssid) && string.Equals(Bssid, other.Bssid) && SignalStrength == other.SignalStrength
                   && Ipv4Address == other.Ipv4Address && Ipv6Address == other.Ipv6Address;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a plain WiFiSpot.
            if (obj.GetType() != GetType()) return false;
            return Equals((WiFiSpot)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same five members that Equals compares, with null strings contributing
            // 0, so equal spots hash alike. Unchecked lets the multiplication wrap instead of
            // throwing.
            unchecked
            {
                var hashCode = (Ssid?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Bssid?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ SignalStrength.GetHashCode();
                hashCode = (hashCode * 397) ^ (Ipv4Address?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Ipv6Address?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}

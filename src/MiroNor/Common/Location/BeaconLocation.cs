/*
 * Reads a beacon location out of a LocationInfo. Parse checks and types each positional or named
 * value, and the constructor turns every per-beacon entry into a Beacon, strongest signal first.
 * Beacon is an immutable value whose equality covers all six fields, and the implicit conversions
 * between the two types pass null through.
 */
using System;
using System.Globalization;
using System.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Location
{
    /// <summary>
    /// Information about beacon-based location: one entry per beacon in range,
    /// each <c>type;id;namespace=..;signal=..;distance=..;mac=..</c> (named fields optional).
    /// </summary>
    public sealed class BeaconLocation : Location
    {
        public BeaconLocation(LocationInfo info)
            : base(info, Parse)
        {
            // Only beacon-type infos are accepted; any other type fails with
            // InvalidOperationException.
            if (info.Type != LocationType.Beacon)
                throw new InvalidOperationException("Location type not applicable.");

            // There must be at least one entry, and each entry needs at least its type and id.
            if (Fields.Length == 0 || Fields.Any(f => f == null || f.Length < 2))
                throw new InvalidOperationException("Missing mandatory fields.");

            // Entries are sorted by signal strength, highest first, and a missing strength sorts
            // last: signals 3, null and 7 give the order 7, 3, null. Ties keep their input order.
            Beacons = Fields
                .Select(f => new Beacon(f.Get(null, 0), f.Get(null, 1), f.Get<string>("namespace"),
                    f.Get<decimal?>("signal"), f.Get<decimal?>("distance"), f.Get<string>("mac")))
                .OrderByDescending(b => b.SignalStrength)
                .ToArray();
        }

        /// <summary>
        /// Maps a value to a field by position or name. Positions 0 and 1 are the mandatory type
        /// and id; later unnamed values take the names namespace, signal, distance and mac in that
        /// order. Any other name, or an unnamed value past position 5, throws.
        /// </summary>
        private static LocationField Parse(string name, string value, int index)
        {
            if (index <= 1)
            {
                // A blank type or id throws ArgumentException carrying the field name.
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException(name);
                return LocationField.Create(value);
            }

            if (string.IsNullOrEmpty(name))
            {
                switch (index)
                {
                    case 2: name = "namespace"; break;
                    case 3: name = "signal"; break;
                    case 4: name = "distance"; break;
                    case 5: name = "mac"; break;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }

            switch (name)
            {
                case "signal":
                // Parsed with the invariant culture, so "1.5" reads as one and a half whatever the
                // device culture. A blank value becomes null, and text that is not a number throws
                // from decimal.Parse.
                case "distance": return LocationField.Create(name,
                    string.IsNullOrWhiteSpace(value) ? (decimal?)null : decimal.Parse(value, CultureInfo.InvariantCulture));
                case "namespace":
                case "mac": return LocationField.Create(name, string.IsNullOrWhiteSpace(value) ? null : value);
            }
            throw new ArgumentException(name);
        }

        public Beacon[] Beacons { get; }

        [CanBeNull]
        public static implicit operator LocationInfo([CanBeNull] BeaconLocation location) => location?.Info;

        [CanBeNull]
        public static implicit operator BeaconLocation([CanBeNull] LocationInfo info) => info == null ? null : new BeaconLocation(info);
    }

    /// <summary>
    /// Information about a single beacon.
    /// </summary>
    public class Beacon : IEquatable<Beacon>
    {
        public Beacon(string beaconType, string id, string @namespace = null, decimal? signalStrength = null, decimal? distanceInMeters = null, string mac = null)
        {
            BeaconType = beaconType;
            Id = id;
            Namespace = @namespace;
            SignalStrength = signalStrength;
            DistanceInMeters = distanceInMeters;
            MAC = mac;
        }

        /// <summary>
        /// Kind of beacon (e.g. iBeacon, Eddystone)
        /// </summary>
        public string BeaconType { get; }

        /// <summary>
        /// Identifier of the beacon
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Namespace (or UUID) the identifier belongs to
        /// </summary>
        public string Namespace { get; }

        /// <summary>
        /// Strength of the signal
        /// </summary>
        public decimal? SignalStrength { get; }

        /// <summary>
        /// Estimated distance to the beacon
        /// </summary>
        public decimal? DistanceInMeters { get; }

        /// <summary>
        /// MAC address of the beacon
        /// </summary>
        public string MAC { get; }

        /// <summary>
        /// Signal and distance take part, so two readings of the same beacon at different strengths
        /// are not equal.
        /// </summary>
        public bool Equals(Beacon other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return BeaconType == other.BeaconType && Id == other.Id && Namespace == other.Namespace
                   && SignalStrength == other.SignalStrength && DistanceInMeters == other.DistanceInMeters && MAC == other.MAC;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime types must match, so an instance of a subclass never equals a
            // plain Beacon here.
            if (obj.GetType() != GetType()) return false;
            return Equals((Beacon)obj);
        }

        public override int GetHashCode()
        {
            // Combines the six field hashes by multiplying by 397 and xoring. Unchecked lets the
            // product wrap on overflow, and null strings count as 0.
            unchecked
            {
                var hashCode = (BeaconType?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Id?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Namespace?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ SignalStrength.GetHashCode();
                hashCode = (hashCode * 397) ^ DistanceInMeters.GetHashCode();
                hashCode = (hashCode * 397) ^ (MAC?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}

/*
 * Geo location holding latitude, longitude and optional altitude, speed, direction and accuracy.
 * When built from a LocationInfo, the base class splits Data with this type's Parse, and the
 * properties are then read from the first item. When built from two coordinates, they are
 * serialized into a fresh Info stamped with the current UTC time.
 */
using System;
using System.Globalization;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Location
{
	public sealed class GeoLocation : Location
	{
		public GeoLocation(LocationInfo info)
			: base(info, Parse)
		{
			if (info.Type != LocationType.Geo)
			{
				throw new InvalidOperationException("Location type not applicable.");
			}

			// The first two positional fields are the mandatory coordinates.
			if (Fields[0].Length < 2)
			{
				throw new InvalidOperationException("Missing mandatory fields.");
			}

			Latitude = Fields[0].Get<decimal>(null, 0);
			Longitude = Fields[0].Get<decimal>(null, 1);
			// Optional values are looked up by name, so they are found only when written as
			// name=value. For example, 59.91;10.75;alt=12 gives Altitude 12.
			Altitude = Fields[0].Get<decimal?>("alt", -1);
			Speed = Fields[0].Get<decimal?>("speed", -1);
			Direction = Fields[0].Get<decimal?>("dir", -1);
			Accuracy = Fields[0].Get<decimal?>("acc", -1);
		}

		public GeoLocation(decimal latitude, decimal longitude)
			: base(LocationType.Geo, DateTime.UtcNow, new[] { LocationField.Create(latitude), LocationField.Create(longitude) })
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		private static LocationField Parse(string name, string value, int index)
		{
			// Fields after the first two become nullable decimals, with blank values becoming
			// null. The first two must parse as invariant-culture decimals, or construction
			// throws.
			return index > 1
				? LocationField.Create(name, !string.IsNullOrWhiteSpace(value) ? (decimal?) decimal.Parse(value, CultureInfo.InvariantCulture) : null)
				: LocationField.Create(decimal.Parse(value, CultureInfo.InvariantCulture));
		}

		public decimal Latitude { get; }
		public decimal Longitude { get; }
		public decimal? Altitude { get; }
		public decimal? Speed { get; }
		public decimal? Direction { get; }
		public decimal? Accuracy { get; }

		[CanBeNull]
		public static implicit operator LocationInfo([CanBeNull] GeoLocation location)
		{
			return location?.Info;
		}

		[CanBeNull]
		public static implicit operator GeoLocation([CanBeNull] LocationInfo info)
		{
			return info != null ? new GeoLocation(info) : null;
		}
	}
}

/*
 * Reads location values by name or position and turns locations into short display text. GetField
 * and the LocationField[] Get overloads find one parsed field, and a valid index wins over a
 * case-insensitive name. Get on Location instead reads typed properties of the concrete subclass
 * through a fixed lowercase key. The ToText overloads pick a per-type formatter by declared or
 * runtime type, and LocationInfo uses them to fill its Text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Location
{
	public static class Extensions
	{
		public static LocationField GetField(this LocationField[] fields, string name = null, int index = -1)
		{
			if (fields == null)
			{
				return null;
			}

			// A valid index wins even when a name is also given. A negative or out-of-range index
			// falls through to the name lookup, and if neither is usable the result is null.
			if (index >= 0 && index < fields.Length)
			{
				return fields[index];
			}

			// Unnamed fields carry an empty Name, so only fields written as name=value can be
			// found here.
			return !string.IsNullOrWhiteSpace(name) ? fields.FirstOrDefault(f => string.Equals(name, f.Name, StringComparison.OrdinalIgnoreCase)) : null;
		}

		public static T Get<T>(this LocationField[] fields, string name = null, int index = -1)
		{
			LocationField field = GetField(fields, name, index);

			// A missing field yields default(T). A present field whose Value is not already a T
			// throws from LocationField.Get rather than being converted.
			return field != null ? field.Get<T>() : default(T);
		}

		public static string Get(this LocationField[] fields, string name = null, int index = -1)
		{
			return Get<string>(fields, name, index);
		}

		public static T Get<T>(this Location location, string name = null, int index = -1)
		{
			try
			{
				// Each lookup below returns default(T) in three cases: the key is unknown for the
				// concrete type, the index points past the list, or the stored value cannot be
				// cast to T. The catch absorbs those exceptions.
				if (location == null || name == null)
				{
					return default(T);
				}
				
				if (location is WiFiLocation wifiLocation)
				{
					// Zero and negative index both select the first spot.
					WiFiSpot spot = wifiLocation.Spots[index > 0 ? index : 0];
					switch (name.ToLower())
					{
						case "ssid": return (T)(object)spot.Ssid;
						case "bssid": return (T)(object)spot.Bssid;
						// A missing signal is reported as -1.
						case "signal": return (T)(object)spot.SignalStrength.GetValueOrDefault(-1M);
						case "ipv4": return (T)(object)spot.Ipv4Address;
						case "ipv6": return (T)(object)spot.Ipv6Address;
					}
				}
				else if (location is BeaconLocation beaconLocation)
				{
					Beacon beacon = beaconLocation.Beacons[index > 0 ? index : 0];
					switch (name.ToLower())
					{
						case "beacontype": return (T)(object)beacon.BeaconType;
						case "id": return (T)(object)beacon.Id;
						case "namespace": return (T)(object)beacon.Namespace;
						case "signal": return (T)(object)beacon.SignalStrength.GetValueOrDefault(-1M);
						case "distance": return (T)(object)beacon.DistanceInMeters.GetValueOrDefault(-1M);
						case "mac": return (T)(object)beacon.MAC;
					}
				}
				else if (location is GeoLocation geoLocation)
				{
					// Geo and tag locations hold a single item, so any index above zero returns
					// default(T).
					if (index <= 0)
					{
						switch (name.ToLower())
						{
							case "lat": return (T) (object) geoLocation.Latitude;
							case "lon": return (T) (object) geoLocation.Longitude;
							// Missing altitude and direction come back as decimal.MaxValue.
							// Missing speed and accuracy come back as -1.
							case "alt": return (T) (object) geoLocation.Altitude.GetValueOrDefault(decimal.MaxValue);
							case "speed": return (T) (object) geoLocation.Speed.GetValueOrDefault(-1M);
							case "dir": return (T) (object) geoLocation.Direction.GetValueOrDefault(decimal.MaxValue);
							case "acc": return (T) (object) geoLocation.Accuracy.GetValueOrDefault(-1M);
							case "timestamp": return (T) (object) geoLocation.Timestamp;
						}
					}
				}
				else if (location is TagLocation tagLocation)
				{
					if (index <= 0)
					{
						switch (name.ToLower())
						{
							case "id": return (T)(object)tagLocation.Id;
							// Tag coordinates are optional, and missing ones read as
							// decimal.MaxValue.
							case "lat": return (T)(object)tagLocation.Latitude.GetValueOrDefault(decimal.MaxValue);
							case "lon": return (T)(object)tagLocation.Longitude.GetValueOrDefault(decimal.MaxValue);
							case "alt": return (T)(object)tagLocation.Altitude.GetValueOrDefault(decimal.MaxValue);
							case "name": return (T)(object)tagLocation.Name;
							case "timestamp": return (T)(object)tagLocation.Timestamp;
						}
					}
				}

				return default(T);
			}
			catch (Exception)
			{
				return default(T);
			}
		}

		public static int GetCount(this Location location)
		{
			// Counts item groups (the bracketed lists), not the fields within one group.
			// Unbracketed data gives 1.
			return location.Fields.Length;
		}

		[NotNull]
		public static string ToText([CanBeNull] this LocationInfo locationInfo)
		{
			try
			{
				// Each cast goes through the target type's conversion from LocationInfo. For Geo
				// and Tag that conversion builds a new location from Data on every call. A null
				// info or an unmatched type gives an empty string.
				return locationInfo?.Type == LocationType.Geo
					? ((GeoLocation) locationInfo).ToText()
					: locationInfo?.Type == LocationType.WiFi
						? ((WiFiLocation) locationInfo).ToText()
						: locationInfo?.Type == LocationType.Beacon
							? ((BeaconLocation) locationInfo).ToText()
							: locationInfo?.Type == LocationType.Tag
								? ((TagLocation) locationInfo).ToText()
								: string.Empty;
			}
			catch (Exception)
			{
				// If building or formatting fails, returns the raw type|timestamp|data form
				// instead.
				return locationInfo?.ToString() ?? "";
			}
		}

		[NotNull]
		public static string ToText([CanBeNull] this Location location)
		{
			try
			{
				return location is GeoLocation geoLocation
					? geoLocation.ToText()
					: location is WiFiLocation wifiLocation
						? wifiLocation.ToText()
						: location is BeaconLocation beaconLocation
							? beaconLocation.ToText()
							: location is TagLocation tagLocation
								? tagLocation.ToText()
								: string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		public static string ToText(this GeoLocation geoLocation)
		{
			return geoLocation.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + geoLocation.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public static string ToText(this WiFiLocation wifiLocation)
		{
			// Lists the three strongest spots, ranking a missing signal as 0. For example, signals
			// -40, -70, null and -90 order as null, -40, -70. Each spot appears as Ssid(signal)
			// with two decimals, such as Home(-40.00), and a missing signal prints as empty
			// parentheses.
			return string.Join(", ", wifiLocation.Spots
				.OrderByDescending(w => w.SignalStrength ?? 0.0M)
				.Select(ws => $"{ws.Ssid}({ws.SignalStrength:.00})")
				.Take(3));
		}

		public static string ToText(this BeaconLocation beaconLocation)
		{
			// Uses the same ranking and format as the WiFi text, but with the beacon Id.
			return string.Join(", ", beaconLocation.Beacons
				.OrderByDescending(w => w.SignalStrength ?? 0.0M)
				.Select(b => $"{b.Id}({b.SignalStrength:.00})")
				.Take(3));
		}

		public static string ToText(this TagLocation tagLocation)
		{
			// Falls back to the mandatory Id when Name is blank.
			return !string.IsNullOrWhiteSpace(tagLocation.Name) ? tagLocation.Name : tagLocation.Id;
		}
	}
}

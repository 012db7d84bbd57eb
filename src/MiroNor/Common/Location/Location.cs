/*
 * Base location that keeps a LocationInfo plus its data split into item groups of LocationField
 * values. One constructor builds Info by serializing the given fields. Another parses Info.Data
 * through a field factory, so subclasses decide how each name, value and position becomes a field.
 * Parse and TryParse first read the text as a LocationInfo, then construct the subclass that
 * matches its type. Equality, hashing and text form all delegate to Info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Location
{
	public class Location
	{
		protected Location(LocationType type, DateTime timestamp, [NotNull] LocationField[] fields)
			: this(type, timestamp, new[] { fields })
		{
		}

		protected Location(LocationType type, DateTime timestamp, [NotNull] LocationField[][] fields)
		{
			if (fields == null)
			{
				throw new ArgumentNullException("fields");
			}

			if (fields.Length == 0)
			{
				throw new ArgumentException("Empty field array.", nameof(fields));
			}

			if (fields.Any(f => f == null || f.Length == 0))
			{
				throw new ArgumentException("Empty fields.", nameof(fields));
			}

			Fields = fields;

			// Info is derived from the fields, so its Data matches what Fields holds at
			// construction.
			Info = new LocationInfo(type, timestamp, SerializeList(Fields));
		}

		protected Location(LocationInfo info, Func<string, string, int, LocationField> fieldFactory)
		{
			if (fieldFactory == null)
			{
				throw new ArgumentNullException("fieldFactory");
			}

			Info = info ?? throw new ArgumentNullException("info");

			// ToArray forces the lazy parse here, so a malformed item throws from the constructor.
			Fields = ParseList(info.Data, fieldFactory).ToArray();
		}

		private Location(LocationInfo info)
			: this(info, (name, value, index) => LocationField.Create(name, value))
		{
		}

		private static IEnumerable<LocationField[]> ParseList(string data, Func<string, string, int, LocationField> fieldFactory)
		{
			// Each bracketed part is one item, matched lazily: [1;2][3;4] yields two groups, and
			// text outside the brackets is ignored. Data without brackets is a single item.
			var matches = Regex.Matches(data, @"\[.*?\]");
			if (matches.Count == 0)
			{
				yield return ParseFields(data, fieldFactory).ToArray();
			}
			else
			{
				foreach (Match match in matches)
				{
					yield return ParseFields(match.Value.TrimStart('[').TrimEnd(']'), fieldFactory).ToArray();
				}
			}
		}

		private static IEnumerable<LocationField> ParseFields(string item, Func<string, string, int, LocationField> fieldFactory)
		{
			if (string.IsNullOrWhiteSpace(item))
			{
				// A blank item, such as [] inside bracketed data, fails the whole parse.
				throw new ArgumentException("Null or empty location data.", nameof(item));
			}

			string[] fields = item.Split(';');
			for (int i = 0; i < fields.Length; i++)
			{
				yield return LocationField.Parse(fields[i], i, fieldFactory);
			}
		}

		private static string SerializeList(LocationField[][] fields)
		{
			// A single group is written without brackets, mirroring ParseList, so a round trip
			// keeps the same shape.
			if (fields.Length == 1)
			{
				return SerializeFields(fields[0]);
			}

			var builder = new StringBuilder();

			fields.ForEach(f => builder.Append("[" + SerializeFields(f) + "]"));

			return builder.ToString();
		}

		private static string SerializeFields(LocationField[] fields)
		{
			// Optional named fields without a value are dropped, while unnamed ones are kept even
			// when null.
			string[] values = fields.WhereNot(
					f => f.Type == FieldType.Optional && f.Value == null)
				.Select(f => f.ToString())
				.ToArray();
			return string.Join(";", values);
		}

		public LocationType Type => Info.Type;

		protected LocationInfo Info { get; }

		protected internal LocationField[][] Fields { get; set; }

		public DateTime Timestamp => Info.Timestamp;

		protected bool Equals(Location other)
		{
			// Two locations are equal when their Info is equal, whatever their runtime subclass.
			return Info.Equals(other.Info);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return obj is Location location && Equals(location);
		}

		public override int GetHashCode()
		{
			return Info.GetHashCode();
		}

		public override string ToString()
		{
			return Info.ToString();
		}

		public static T Parse<T>(string location)
			where T : Location
		{
			if (string.IsNullOrWhiteSpace(location))
			{
				throw new ArgumentNullException(nameof(location));
			}

			// TryParse also fails when the built subclass is not a T. So asking for GeoLocation on
			// tag data ends here with a FormatException.
			if (!TryParse(location, out T result))
			{
				throw new FormatException("Value could not be parsed to a Location: " + location);
			}

			return result;
		}

		public static Location Parse(string location)
		{
			return Parse<Location>(location);
		}

		public static bool TryParse<T>(string location, out T result)
			where T : Location
		{
			result = default(T);
			if (!LocationInfo.TryParse(location, out LocationInfo lInfo))
			{
				return false;
			}

			try
			{
				switch (lInfo.Type)
				{
					case LocationType.Geo:
						result = (T) (object) new GeoLocation(lInfo);
						break;
					case LocationType.Tag:
						result = (T) (object) new TagLocation(lInfo);
						break;
					case LocationType.Beacon:
						result = (T) (object) new BeaconLocation(lInfo);
						break;
					case LocationType.WiFi:
						result = (T)(object)new WiFiLocation(lInfo);
						break;
					default:
						// Types without a subclass keep their fields as plain strings.
						result = (T)(object)new Location(lInfo);
						break;
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		public static bool TryParse(string location, out Location result)
		{
			return TryParse<Location>(location, out result);
		}

		[CanBeNull]
		public static implicit operator LocationInfo([CanBeNull] Location location)
		{
			return location?.Info;
		}

		[CanBeNull]
		public static implicit operator Location([CanBeNull] LocationInfo info)
		{
			// Creates a base Location, not the subclass that matches info.Type.
			return info != null ? new Location(info) : null;
		}

		public static implicit operator TypedValue<LocationInfo>(Location location)
		{
			return TypedValue.New(ValueTypes.Location, location.Info);
		}
	}
}

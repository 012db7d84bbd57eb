/*
 * Serializable record of a location as type, UTC timestamp and data string, with Text holding the
 * display form. The public constructors validate the data, then compute Text by building the
 * matching Location and formatting it. ToLocation caches that object. Parsing accepts either
 * type|timestamp|data or bare data recognized as geo coordinates. Data contract deserialization
 * goes through the private setters, where a pipe-form Data value also sets type, timestamp and
 * Text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Location
{
	[DataContract(Namespace = "")]
	public sealed class LocationInfo : IEquatable<LocationInfo>
	{
		/// <summary>
		/// Holds the result of ToLocation, set only when building succeeds.
		/// </summary>
		private Location _location;

		private string _data;

		private DateTime _timestamp;

		private LocationType _type;

		private LocationInfo()
		{
		}

		public LocationInfo(LocationType type, [NotNull] string data)
			: this(type, DateTime.UtcNow, data)
		{
		}

		public LocationInfo(LocationType type, DateTime timestamp, [NotNull] string data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (string.IsNullOrWhiteSpace(data))
			{
				throw new ArgumentException("Data is empty or null.", "data");
			}
			// '|' separates the parts in ToString and Parse, so it cannot appear in the data.
			if (data.IndexOf('|') != -1)
			{
				throw new ArgumentException("Data contains invalid character. Data not allows: |", "data");
			}
			this._type = type;
			this._timestamp = timestamp.ToUniversalTime();
			this._data = data;
			// Text is empty when the type has no subclass or the data does not parse, because
			// ToLocation then returns null.
			this.Text = this.ToLocation().ToText();
		}

		[DataMember]
		public LocationType Type
		{
			get
			{
				return this._type;
			}
			private set
			{
				// An incoming Unknown leaves the current type as it is.
				if (value != LocationType.Unknown)
				{
					this._type = value;
				}
			}
		}

		[DataMember]
		public DateTime Timestamp
		{
			get
			{
				return this._timestamp;
			}
			private set
			{
				// A default timestamp is likewise ignored.
				if (value != default(DateTime))
				{
					this._timestamp = value;
				}
			}
		}

		[DataMember]
		public string Data
		{
			get
			{
				return this._data;
			}
			private set
			{
				// A pipe-form value, such as ToString output, replaces type, timestamp and data
				// together and recomputes Text. Any other value is stored as is, and Text is left
				// untouched.
				if (value.IndexOf('|') != -1 && LocationInfo.TryParse(value, out LocationType val, out DateTime val2, out this._data))
				{
					this._type = val;
					this._timestamp = val2.ToUniversalTime();
					this.Text = this.ToLocation().ToText();
				}
				else
				{
					this._data = value;
				}
			}
		}

		[DataMember(IsRequired = false)]
		public string Text { get; private set; }

		public bool Equals(LocationInfo other)
		{
			// Timestamps are compared in whole milliseconds (10,000 ticks each) and data
			// case-insensitively. GetHashCode uses the same granularity and comparer, so equal
			// objects hash alike. A null other fails the type comparison.
			if (object.Equals(this.Type, other?.Type) && object.Equals(this.Timestamp.Ticks / 10000, other?.Timestamp.Ticks / 10000))
			{
				return string.Equals(this.Data, other?.Data, StringComparison.OrdinalIgnoreCase);
			}
			return false;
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
			return obj is LocationInfo && this.Equals((LocationInfo)obj);
		}

		public override string ToString()
		{
			// The invariant general timestamp format keeps whole seconds only.
			return new StringBuilder().Append((int)this.Type).Append('|').Append(this.Timestamp.ToString(CultureInfo.InvariantCulture))
				.Append('|')
				.Append(this.Data)
				.ToString();
		}

		public override int GetHashCode()
		{
			return (((int)this.Type * 397) ^ (this.Timestamp.Ticks / 10000).GetHashCode())
				* 397 ^ ((this.Data != null) ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.Data) : 0);
		}

		public static LocationInfo Parse(string location)
		{
			if (string.IsNullOrWhiteSpace(location))
			{
				throw new ArgumentNullException("location");
			}
			if (!LocationInfo.TryParse(location, out LocationInfo result))
			{
				throw new FormatException("Value could not be parsed to a Location: " + location);
			}
			return result;
		}

		public static bool TryParse(string location, out LocationInfo result)
		{
			if (LocationInfo.TryParse(location, out LocationType type, out DateTime timestamp, out string data))
			{
				try
				{
					// The constructor can still reject the data, for example a blank third part,
					// and that rejection becomes false.
					result = new LocationInfo(type, timestamp, data);
					return true;
				}
				catch
				{
				}
			}
			result = null;
			return false;
		}

		private static bool TryParse(string location, out LocationType type, out DateTime timestamp, out string data)
		{
			if (string.IsNullOrWhiteSpace(location))
			{
				type = LocationType.Unknown;
				timestamp = default(DateTime);
				data = null;
				return false;
			}
			// Only one part or three parts are accepted.
			string[] array = location.Split('|');
			switch (array.Length)
			{
			case 1:
				// Bare data is accepted only when it starts with two ';'-separated numbers, which
				// marks it as geo. For example, 59.91;10.75 gets type Geo and the current UTC
				// time.
				if (LocationInfo.TryDetermineLocationType(location, out LocationType locationType))
				{
					type = locationType;
					timestamp = DateTime.UtcNow;
					data = location;
					return true;
				}
				break;
			case 3:
				// The type may be given by name or number, ignoring case. A timestamp without a
				// zone is read as UTC.
				if (Enum.TryParse(array[0], true, out type) && DateTime.TryParse(array[1], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out timestamp))
				{
					data = array[2];
					return true;
				}
				break;
			}
			type = LocationType.Unknown;
			timestamp = default(DateTime);
			data = null;
			return false;
		}

		private static bool TryDetermineLocationType(string data, out LocationType locationType)
		{
			locationType = LocationType.Unknown;
			if (new Regex("^-?\\d+.?\\d*;-?\\d+.?\\d*;?").IsMatch(data))
			{
				locationType = LocationType.Geo;
				return true;
			}
			return false;
		}

		public Location ToLocation()
		{
			if (this._location != null)
			{
				return this._location;
			}
			try
			{
				switch (this.Type)
				{
				case LocationType.Geo:
					this._location = new GeoLocation(this);
					return this._location;
				case LocationType.WiFi:
					this._location = new WiFiLocation(this);
					return this._location;
				case LocationType.Beacon:
					this._location = new BeaconLocation(this);
					return this._location;
				case LocationType.Tag:
					this._location = new TagLocation(this);
					return this._location;
				default:
					// Types without a subclass here return null, and nothing is cached.
					return null;
				}
			}
			catch
			{
				// A parse failure also returns null without caching, so the next call tries again.
				return null;
			}
		}
	}
}

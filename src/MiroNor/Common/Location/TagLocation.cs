/*
 * Tag location identified by a mandatory Id, with an optional name and coordinates. Its Parse
 * accepts fields either by name or by position, where positions one to four mean name, lat, lon
 * and alt. Every field except the Id is stored under its name.
 */
using System;
using System.Globalization;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Location
{
	public sealed class TagLocation : Location
	{
		public TagLocation(LocationInfo info)
			: base(info, Parse)
		{
			if (info.Type != LocationType.Tag)
			{
				throw new InvalidOperationException("Location type not applicable.");
			}

			if (Fields[0].Length < 1)
			{
				throw new InvalidOperationException("Missing mandatory fields.");
			}

			Id = Fields[0].Get<string>(null, 0);
			Name = Fields[0].Get<string>("name", -1);
			Latitude = Fields[0].Get<decimal?>("lat", -1);
			Longitude = Fields[0].Get<decimal?>("lon", -1);
			Altitude = Fields[0].Get<decimal?>("alt", -1);
		}

		private static LocationField Parse(string name, string value, int index)
		{
			if (index == 0)
			{
				if (string.IsNullOrWhiteSpace(value))
				{
					// The Id at position 0 must not be blank, and any name written before it is
					// discarded.
					throw new ArgumentException(name);
				}

				return LocationField.Create(value);
			}
			
			if (string.IsNullOrEmpty(name))
			{
				switch (index)
				{
					case 1: name = "name"; break;
					case 2: name = "lat"; break;
					case 3: name = "lon"; break;
					case 4: name = "alt"; break;
					// Unnamed fields beyond position four are rejected. For example,
					// T1;Lobby;59.9;10.7 fills Id, Name, lat and lon, while a fifth positional
					// value throws.
					default: throw new ArgumentOutOfRangeException(nameof(index));
				}
			}

			switch (name)
			{
				case "name":
					return LocationField.Create(name, string.IsNullOrWhiteSpace(value) ? null : value);
				case "lat": case "lon": case "alt":
					return LocationField.Create(name, !string.IsNullOrWhiteSpace(value) ? (decimal?)decimal.Parse(value, CultureInfo.InvariantCulture) : null);
				default: 
					// Only the four known names are allowed, and any other name fails the parse.
					throw new ArgumentException(name);
			}
		}

		public string Id { get; }
		public string Name { get; }
		public decimal? Latitude { get; }
		public decimal? Longitude { get; }
		public decimal? Altitude { get; }

		[CanBeNull]
		public static implicit operator LocationInfo([CanBeNull] TagLocation location)
		{
			return location?.Info;
		}

		[CanBeNull]
		public static implicit operator TagLocation([CanBeNull] LocationInfo info)
		{
			// Each conversion builds a new TagLocation, and it throws if info is not a tag.
			return info != null ? new TagLocation(info) : null;
		}
	}
}

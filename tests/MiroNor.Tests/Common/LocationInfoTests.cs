/*
 * Tests LocationInfo text handling. ToString writes type, timestamp and data separated by '|', and
 * Parse reads that back, also accepting the type by name or the data alone. Malformed text or data
 * is refused.
 */
using System;
using MiroNor.Common.Location;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class LocationInfoTests
    {
        [Fact]
        public void LocationParsesAndFormats()
        {
            var location = new LocationInfo(LocationType.Geo, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), "47.5;8.25;alt=400");

            var text = location.ToString();
            // Geo is written as its number 1, and the timestamp in month/day/year order.
            Assert.Equal("1|01/02/2020 03:04:05|47.5;8.25;alt=400", text);
            var parsed = LocationInfo.Parse(text);
            Assert.Equal(location, parsed);
            Assert.Equal(DateTimeKind.Utc, parsed.Timestamp.Kind);

            // Converting to GeoLocation reads the first two data fields as latitude and longitude
            // and the alt key as altitude, while absent values such as Speed stay null.
            GeoLocation geo = parsed;
            Assert.Equal(47.5m, geo.Latitude);
            Assert.Equal(8.25m, geo.Longitude);
            Assert.Equal(400m, geo.Altitude);
            Assert.Null(geo.Speed);
            Assert.Equal(400m, geo.Get<decimal>("alt"));

            // Text with no '|' is taken as Geo data alone.
            var bare = LocationInfo.Parse("-33.9;18.4");
            Assert.Equal(LocationType.Geo, bare.Type);
            Assert.Equal("-33.9;18.4", bare.Data);
            Assert.Equal(LocationType.Geo, LocationInfo.Parse("Geo|2020-01-02 03:04:05|1;2").Type);
        }

        [Theory]
        [InlineData("somewhere")]
        [InlineData("Geo|not a time|1;2")]
        [InlineData("1|2|3|4")]
        [InlineData("Geo|2020-01-02 03:04:05| ")]
        public void InvalidLocationTextIsRefused(string text)
        {
            Assert.False(LocationInfo.TryParse(text, out var result));
            Assert.Null(result);
            Assert.Throws<FormatException>(() => LocationInfo.Parse(text));
        }

        [Fact]
        public void InvalidLocationDataIsRefused()
        {
            // Blank text is refused with ArgumentNullException rather than the FormatException
            // used for malformed text.
            Assert.Throws<ArgumentNullException>(() => LocationInfo.Parse(" "));
            // Data containing '|' would clash with the field separator in the text form, so it is
            // refused.
            Assert.Throws<ArgumentException>(() => new LocationInfo(LocationType.Geo, "1;2|3"));
            Assert.Throws<ArgumentException>(() => new LocationInfo(LocationType.Geo, " "));
        }
    }
}

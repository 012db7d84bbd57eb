/*
 * Tests ObjectBuilder, which turns an object into a string-keyed dictionary of its properties and
 * back into a typed object. Settings covers scalar, Maybe, enum, list, nested, renamed, ignored
 * and untyped sequence properties. Values builds input dictionaries that parse, so each test
 * alters one entry to isolate a failure. The last test parses GlobalizationConfig the same way and
 * checks its derived time zone and culture.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common;
using MiroNor.Common.Config;
using MiroNor.Common.Reflection;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class ObjectBuilderTests
    {
        public sealed class Settings
        {
            public int Port { get; set; }
            public Maybe<string> Host { get; set; }
            public TimeSpan Timeout { get; set; }
            public DayOfWeek Day { get; set; }
            public List<int> Ports { get; set; }
            public Inner Sub { get; set; }
            /// <summary>
            /// Key makes the dictionary entry 'alias' instead of the property name, and Ignore
            /// keeps Skipped out in both directions.
            /// </summary>
            [ObjectBuilder.Key("alias")] public string Named { get; set; }
            [ObjectBuilder.Ignore] public string Skipped { get; set; }
            public IEnumerable<object> Items { get; set; }
            public IEnumerable<KeyValuePair<string, object>> Extra { get; set; }
        }

        public sealed class Inner
        {
            public bool Flag { get; set; }
        }

        private static Dictionary<string, object> Values(params (string Key, object Value)[] entries)
        {
            // Every property but Host and Skipped has an entry. Port must be present, since a
            // missing one fails the parse, while a missing Maybe Host only leaves it empty.
            // Matching ignores case, so overrides replace defaults whatever their spelling.
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "Port", 1 }, { "Timeout", TimeSpan.Zero }, { "Day", "Monday" }, { "Ports", null }, { "Sub", null },
                { "alias", null }, { "Items", null }, { "Extra", null },
            };
            foreach (var (key, value) in entries)
                values[key] = value;
            return values;
        }

        [Fact]
        public void ObjectAndDictionaryConvertBothWays()
        {
            var settings = new Settings
            {
                Port = 8080, Host = Maybe.Create("example.org"), Timeout = TimeSpan.FromSeconds(3), Day = DayOfWeek.Friday,
                Ports = new List<int> { 1, 2 }, Sub = new Inner { Flag = true }, Named = "n", Skipped = "s",
                Items = new object[] { 1, "a" }, Extra = new Dictionary<string, object> { { "k", 1 } },
            };

            var dictionary = ObjectBuilder.Build(settings);
            Assert.False(dictionary.ContainsKey("Skipped"));
            Assert.Equal("n", dictionary["alias"]);
            // The nested Inner is built into its own dictionary, looked up here with lowercase
            // keys.
            Assert.Equal(true, ((IDictionary<string, object>)dictionary["sub"])["flag"]);

            var back = ObjectBuilder.Parse<Settings>(dictionary);
            Assert.Equal(8080, back.Port);
            Assert.Equal("example.org", back.Host.Value);
            Assert.Equal(TimeSpan.FromSeconds(3), back.Timeout);
            Assert.Equal(DayOfWeek.Friday, back.Day);
            Assert.Equal(new[] { 1, 2 }, back.Ports);
            Assert.True(back.Sub.Flag);
            Assert.Equal("n", back.Named);
            // Skipped was never written, so it comes back null.
            Assert.Null(back.Skipped);
            Assert.Equal(new object[] { 1, "a" }, back.Items);
            Assert.Equal(1, new Dictionary<string, object>(back.Extra)["k"]);
        }

        [Fact]
        public void UntypedSequencesAreTakenAsTheyAre()
        {
            // ObjectBuilder.cs:393,697: IEnumerable<KeyValuePair<string, object>> and IEnumerable<object> pass unchanged
            var items = new List<object> { 1, "a" };
            IEnumerable<KeyValuePair<string, object>> extra = new Dictionary<string, object> { { "k", 1 } };

            var parsed = ObjectBuilder.Parse<Settings>(Values(("Items", items), ("Extra", extra)));

            // These are the same instances, not copies: values already of the untyped sequence
            // types are assigned as they are.
            Assert.Same(items, parsed.Items);
            Assert.Same(extra, parsed.Extra);
            // A number is not a sequence, and a string is not a sequence of key-value pairs, so
            // both fail.
            Assert.False(ObjectBuilder.TryParse<Settings>(Values(("Items", 5))).IsSuccess);
            Assert.False(ObjectBuilder.TryParse<Settings>(Values(("Extra", "text"))).IsSuccess);
        }

        [Fact]
        public void MissingOrInvalidValuesFailTheParse()
        {
            Assert.True(ObjectBuilder.TryParse<Settings>(Values()).IsSuccess);
            // Host is absent from Values, so it parses as an empty Maybe.
            Assert.False(ObjectBuilder.Parse<Settings>(Values()).Host.HasValue);

            var missing = Values();
            missing.Remove("Port");
            var failure = ObjectBuilder.TryParse<Settings>(missing);
            Assert.False(failure.IsSuccess);
            // The failure is reported as an InvalidCastException naming the missing property.
            Assert.IsType<InvalidCastException>(failure.Error);
            Assert.Contains("Port", failure.Error.Message);

            // Text that is no number, an unknown enum name and a number where an object is
            // expected each fail.
            Assert.False(ObjectBuilder.TryParse<Settings>(Values(("Port", "eighty"))).IsSuccess);
            Assert.False(ObjectBuilder.TryParse<Settings>(Values(("Day", "Someday"))).IsSuccess);
            Assert.False(ObjectBuilder.TryParse<Settings>(Values(("Sub", 5))).IsSuccess);
        }

        [Fact]
        public void GlobalizationConfigReadsTimeZoneAndLanguage()
        {
            // GlobalizationConfig.DefaultTimeZoneValue calls the GetTimeZoneInfo extension on the configured name
            var config = ObjectBuilder.Parse<GlobalizationConfig>(new Dictionary<string, object>
            {
                { "DefaultLanguage", "de-CH" }, { "DefaultTimeZone", "Europe/Zurich" },
            });

            // Europe/Zurich has a standard offset of one hour.
            Assert.Equal(TimeSpan.FromHours(1), config.DefaultTimeZoneValue.BaseUtcOffset);
            Assert.Equal("de-CH", config.DefaultLanguageValue.Name);
            // Without a configured zone, the value falls back to UTC.
            Assert.Equal(TimeZoneInfo.Utc, new GlobalizationConfig().DefaultTimeZoneValue);
            Assert.Throws<KeyNotFoundException>(() =>
                new GlobalizationConfig { DefaultTimeZone = Maybe.Create("Nowhere/Never") }.DefaultTimeZoneValue);
        }
    }
}

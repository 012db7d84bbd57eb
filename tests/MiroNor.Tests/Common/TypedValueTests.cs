/*
 * Exercises the value-type layer, where ValueTypeInfo.For maps each ValueTypes member to a
 * validator, a parser and a formatter. TypedValue and Parameter wrap typed values so they
 * serialize to a string (data-contract JSON or XML) or through Newtonsoft JSON and come back
 * equal. The tests check that valid text parses into the type's StorageType and formats
 * canonically, and that invalid text is refused by all three entry points. They also check that
 * collections and dictionaries keep null items, and that ParameterDefinition reads, writes and
 * defaults entries of plain string-keyed dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using MiroNor.Common.Config;
using MiroNor.Common.Location;
using MiroNor.Common.Parameters;
using MiroNor.Common.Text;
using Newtonsoft.Json;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class TypedValueTests
    {
        /// <summary>
        /// Each row pairs raw text with its canonical form. Decimal "1,234" drops the group
        /// separator and formats as 1234, and Char keeps only the first character of "xy". Xml
        /// re-serializes single quotes as double quotes with a space before "/&gt;". DateTime text
        /// formats as month/day/year with a 24-hour time. In "/Date(-86400000)/" the milliseconds
        /// are one day before the Unix epoch, so the result is the day before it. In
        /// "/Date(0+0130)/" the suffix leaves zero milliseconds formatting as the epoch itself.
        /// </summary>
        [Theory]
        [InlineData(ValueTypes.Boolean, "1", "True")]
        [InlineData(ValueTypes.Integer, "-9000000000", "-9000000000")]
        [InlineData(ValueTypes.Int32, "42", "42")]
        [InlineData(ValueTypes.Decimal, "1,234", "1234")]
        [InlineData(ValueTypes.DateTime, "2020-01-02 03:04:05", "01/02/2020 03:04:05")]
        [InlineData(ValueTypes.DateTime, "/Date(-86400000)/", "12/31/1969 00:00:00")]
        [InlineData(ValueTypes.DateTime, "/Date(0+0130)/", "01/01/1970 00:00:00")]
        [InlineData(ValueTypes.TimeSpan, "PT1H30M", "01:30:00")]
        [InlineData(ValueTypes.Guid, "6F9619FF-8B86-D011-B42D-00C04FC964FF", "6f9619ff-8b86-d011-b42d-00c04fc964ff")]
        [InlineData(ValueTypes.Binary, "AQID", "AQID")]
        [InlineData(ValueTypes.Char, "xy", "x")]
        [InlineData(ValueTypes.Email, "a.b@c.org", "a.b@c.org")]
        [InlineData(ValueTypes.Uri, "http://host/path", "http://host/path")]
        [InlineData(ValueTypes.Xml, "<a b='1'/>", "<a b=\"1\" />")]
        [InlineData(ValueTypes.MultiLingualText, "hi", "<mlText><string>hi</string></mlText>")]
        [InlineData(ValueTypes.Location, "1|01/02/2020 03:04:05|47.5;8.25", "1|01/02/2020 03:04:05|47.5;8.25")]
        public void ValueTypeInfoParsesValidatesAndFormats(ValueTypes type, string text, string formatted)
        {
            // Each of the remaining calls goes through the same info object, so validation,
            // parsing and formatting must agree for a type.
            var info = ValueTypeInfo.For(type);

            Assert.True(info.IsValid(text));
            var value = info.Parse(text);
            // The parsed value must fit the declared StorageType. The Integer row uses a number
            // below Int32.MinValue, so that type's storage must hold more than 32 bits.
            Assert.IsAssignableFrom(info.StorageType, value);
            Assert.Equal(formatted, info.ToString(value));
            // TypedValue.Parse has to reach the same value as ValueTypeInfo.Parse, since both
            // results must format to the same text.
            Assert.Equal(formatted, info.ToString(TypedValue.Parse(type, text).Value));
        }

        /// <summary>
        /// Each row is invalid for its type: "4.5" is not integral, "" is empty, "1.2.3" has only
        /// three parts and "&lt;a&gt;" is never closed.
        /// </summary>
        [Theory]
        [InlineData(ValueTypes.Boolean, "maybe")]
        [InlineData(ValueTypes.Int32, "4.5")]
        [InlineData(ValueTypes.DateTime, "not a date")]
        [InlineData(ValueTypes.TimeSpan, "")]
        [InlineData(ValueTypes.Guid, "123")]
        [InlineData(ValueTypes.Binary, "*")]
        [InlineData(ValueTypes.Email, "nobody")]
        [InlineData(ValueTypes.IpV4Address, "1.2.3")]
        [InlineData(ValueTypes.Xml, "<a>")]
        [InlineData(ValueTypes.Location, "somewhere")]
        public void InvalidTextIsRefused(ValueTypes type, string text)
        {
            var info = ValueTypeInfo.For(type);

            // IsValid and TryParse report false, while Parse throws; ThrowsAny accepts any
            // exception type, so the exact one is left open.
            Assert.False(info.IsValid(text));
            Assert.False(info.TryParse(text, out _));
            Assert.ThrowsAny<Exception>(() => info.Parse(text));
        }

        [Fact]
        public void ReservedAndUnknownTypesHaveNoInfo()
        {
            // Any is reserved and gets NotSupportedException, while a number outside the enum gets
            // ArgumentOutOfRangeException.
            Assert.Throws<NotSupportedException>(() => ValueTypeInfo.For(ValueTypes.Any));
            Assert.Throws<ArgumentOutOfRangeException>(() => ValueTypeInfo.For((ValueTypes)999));
            // An Undefined value can be created, but serializing it throws.
            Assert.Throws<NotSupportedException>(() => TypedValue.New(ValueTypes.Undefined).SerializeToString());
        }

        [Fact]
        public void TypedValueRoundTripsThroughDataContractJsonAndXml()
        {
            // Entry builds a one-item collection or dictionary whose items carry the element type
            // given to the constructor.
            var items = new Collection(ValueTypes.Guid).Entry(Guid.NewGuid());
            var durations = new Dictionary(ValueTypes.TimeSpan).Entry("a", TimeSpan.FromMinutes(1));
            var values = new TypedValue[]
            {
                TypedValue.New(ValueTypes.Int32, 5),
                TypedValue.New(ValueTypes.String, "text"),
                TypedValue.New(ValueTypes.DateTime, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc)),
                TypedValue.New(ValueTypes.Location, LocationInfo.Parse("1|01/02/2020 03:04:05|47.5;8.25")),
                TypedValue.New(ValueTypes.Collection, items),
                TypedValue.New(ValueTypes.Dictionary, durations),
            };

            // Every value goes through both string formats, first JSON and then XML; Type is
            // asserted separately from equality.
            foreach (var useJson in new[] { true, false })
            foreach (var value in values)
            {
                var back = TypedValue.DeserializeFromString(value.SerializeToString(useJson), useJson);
                Assert.Equal(value.Type, back.Type);
                Assert.Equal(value, back);
            }

            // This uses the default format, and the TimeSpan element type must bring items back as
            // TimeSpan, not as text.
            var dictionary = (Dictionary)TypedValue.DeserializeFromString(values[5].SerializeToString()).Value;
            Assert.Equal(TimeSpan.FromMinutes(1), dictionary["a"]);
        }

        [Fact]
        public void TypedValueRoundTripsThroughNewtonsoftJson()
        {
            // The indexer keyed by culture adds a German entry beside the default text.
            var text = new MultiLingualText("Hello") { [CultureInfo.GetCultureInfo("de")] = "Hallo" };
            var values = new[]
            {
                TypedValue.New(ValueTypes.Guid, Guid.NewGuid()),
                TypedValue.ForValue(text),
                TypedValue.New(ValueTypes.Xml, XElement.Parse("<a x='1'><b/></a>")),
            };

            foreach (var value in values)
            {
                var back = JsonConvert.DeserializeObject<TypedValue>(JsonConvert.SerializeObject(value));
                Assert.Equal(value.Type, back.Type);
                Assert.Equal(value, back);
            }

            Assert.Equal(ValueTypes.MultiLingualText, values[1].Type);

            // The "_type" field chooses BinaryAudio, and its Content string comes back as the byte
            // array asserted on the next line.
            var audio = JsonConvert.DeserializeObject<TypedValue>("{\"_type\":\"BinaryAudio\",\"Value\":{\"Content\":\"AQID\"}}");
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])audio.Value);
        }

        [Fact]
        public void NullItemsSurviveARoundTrip()
        {
            // A null string is a legal item and must keep its position ahead of "b".
            var names = new Collection(ValueTypes.String);
            names.Add<string>(null);
            names.Add("b");
            var byKey = new Dictionary(ValueTypes.String);
            byKey["a"] = null;
            // The result is held as Parameter so that Value can be set as a plain object.
            Parameter list = Parameter.New(ValueTypes.Collection, "list");
            list.Value = names;
            Parameter map = Parameter.New(ValueTypes.Dictionary, "map");
            map.Value = byKey;

            // The first two asserts go through Parameter string serialization and the last two
            // through Newtonsoft, and both must keep the nulls.
            Assert.Equal(new[] { null, "b" }, ((Collection)Parameter.DeserializeFromString(list.SerializeToString()).Value).Items<string>());
            Assert.Null(((Dictionary)Parameter.DeserializeFromString(map.SerializeToString()).Value)["a"]);
            Assert.Equal(new[] { null, "b" }, JsonConvert.DeserializeObject<Collection>(JsonConvert.SerializeObject(names)).Items<string>());
            Assert.Null(JsonConvert.DeserializeObject<Dictionary>(JsonConvert.SerializeObject(byKey))["a"]);
        }

        [Fact]
        public void ParameterTakesValuesOfDerivedStorageTypesDirectly()
        {
            // Parameter<T>.ObjectValue: a value that already is a T (here a Parameter<int> for T = Parameter) is not converted
            var inner = Parameter.New(ValueTypes.Int32, "inner", 3);
            Parameter outer = Parameter.New(ValueTypes.Parameter, "outer");
            outer.Value = inner;
            // Assert.Same proves the inner parameter is stored as given, without conversion or
            // copying.
            Assert.Same(inner, outer.Value);
            // A parameter nested inside another must also round-trip intact.
            Assert.Equal(outer, Parameter.DeserializeFromString(outer.SerializeToString()));

            // An Undefined parameter takes any object unchanged, here a Uri.
            Parameter any = Parameter.New(ValueTypes.Undefined, "any");
            var uri = new Uri("http://host/");
            any.Value = uri;
            Assert.Same(uri, any.Value);

            Parameter number = Parameter.New(ValueTypes.Int32, "number");
            // A long is converted to the Int32 storage type, so 5L reads back as 5.
            number.Value = 5L;
            Assert.Equal(5, number.Value);
        }

        [Fact]
        public void ParameterDefinitionGetsAndSetsOnDictionary()
        {
            var settings = new Dictionary<string, object>();
            var port = ParameterDefinition.New("port", 80);
            var host = ParameterDefinition.New<string>("host");

            // When the key is absent, Get returns the definition's default of 80.
            Assert.Equal(80, settings.Get(port));
            settings.Set(port, 8080);
            // Set writes under the definition's name, which is the plain key "port".
            Assert.Equal(8080, settings["port"]);
            Assert.Equal(8080, settings.Get(port));
            // The host definition has no default, so TryGet reports false with a null out value
            // and Get throws KeyNotFoundException.
            Assert.False(settings.TryGet(host, out var missing));
            Assert.Null(missing);
            Assert.Throws<KeyNotFoundException>(() => settings.Get(host));

            var required = ParameterDefinition.New<int>("port");
            // In a string dictionary the text "8080" is converted to the int 8080.
            Assert.Equal(8080, new Dictionary<string, string> { { "port", "8080" } }.Get(required));
            // An object entry holding unconvertible text throws InvalidCastException instead of
            // falling back.
            Assert.Throws<InvalidCastException>(() => new Dictionary<string, object> { { "port", "eighty" } }.Get(required));
            // An int definition declared with the String value type is rejected.
            Assert.Throws<ArgumentException>(() => ParameterDefinition.New<int>("port", ValueTypes.String));

            var day = ParameterDefinition.Enum("day", DayOfWeek.Monday);
            Assert.Equal(DayOfWeek.Monday, day.DefaultValue);
            var raw = new Dictionary<string, string>();
            // Enum definitions store the member's name as text.
            day.Set(raw, DayOfWeek.Friday);
            Assert.Equal("Friday", raw["day"]);
            Assert.Equal(DayOfWeek.Friday, raw.Get(day));
            raw["day"] = "someday";
            // An unknown name falls back to the default, Monday, rather than throwing, unlike the
            // int case above.
            Assert.Equal(DayOfWeek.Monday, raw.Get(day));
        }
    }
}

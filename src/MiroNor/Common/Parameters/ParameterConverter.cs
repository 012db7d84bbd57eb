/*
 * Converts parameters to and from a JSON object that carries a value-type tag. Writing turns XML
 * values into shapes that JSON can carry. Reading first builds an empty parameter from the tag
 * through Parameter.New, then reads the value token with the storage type of that value type. The
 * tag therefore decides how the value is interpreted, and it must travel with the value.
 */
using System;
using System.Xml.Linq;
using MiroNor.Common.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiroNor.Common.Parameters
{
    /// <summary>
    /// Writes a <see cref="Parameter"/> as { "_type", "Name", "IsReadOnly", "Value" } and reads it back,
    /// creating the <see cref="Parameter{T}"/> that fits the value type.
    /// </summary>
    public sealed class ParameterConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Parameter).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Anything that is not a Parameter, null included, is written as a JSON null.
            if (!(value is Parameter parameter))
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName("_type");
            serializer.Serialize(writer, parameter.Type);
            writer.WritePropertyName(nameof(Parameter.Name));
            writer.WriteValue(parameter.Name);
            writer.WritePropertyName(nameof(Parameter.IsReadOnly));
            writer.WriteValue(parameter.IsReadOnly);
            writer.WritePropertyName(nameof(Parameter.Value));

            var content = parameter.Value;
            // Multilingual text is written as a MultiLingualText object rather than as raw XML.
            // Other XML values become unformatted strings, which ReadValue parses back from a
            // string token.
            if (parameter.Type == ValueTypes.MultiLingualText && content is XElement mlText)
                content = MultiLingualText.FromXml(mlText);
            else if (content is XElement xml)
                content = xml.ToString(SaveOptions.DisableFormatting);
            serializer.Serialize(writer, content);

            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var obj = JObject.Load(reader);
            // The tag is required because it picks the parameter and its storage type. Name and
            // read-only fall back to empty and false. Property names match case-insensitively, so
            // "_TYPE" is accepted too.
            if (!obj.TryGetValue("_type", StringComparison.OrdinalIgnoreCase, out var typeToken))
                throw new JsonException("Could not find property with name '_type'");

            var type = typeToken.ToObject<ValueTypes>();
            var name = obj.GetValue(nameof(Parameter.Name), StringComparison.OrdinalIgnoreCase)?.ToObject<string>() ?? string.Empty;
            var parameter = Parameter.New(type, name);
            parameter.IsReadOnly = obj.GetValue(nameof(Parameter.IsReadOnly), StringComparison.OrdinalIgnoreCase)?.ToObject<bool>() ?? false;

            var valueToken = obj.GetValue(nameof(Parameter.Value), StringComparison.OrdinalIgnoreCase);
            // A missing or null value token leaves the parameter as Parameter.New created it.
            if (valueToken != null && valueToken.Type != JTokenType.Null)
                parameter.Value = ReadValue(type, valueToken, serializer);
            return parameter;
        }

        private static object ReadValue(ValueTypes type, JToken token, JsonSerializer serializer)
        {
            var typeInfo = ValueTypeInfo.For(type);
            // Types not stored as XElement are deserialized straight into their storage type.
            if (typeInfo.StorageType != typeof(XElement))
                return token.ToObject(typeInfo.StorageType, serializer);

            // XML types accept the string form that WriteJson writes for plain XML, as well as an
            // object form. A multilingual text object is stored again as its mlText element,
            // mirroring WriteJson.
            if (token.Type == JTokenType.String)
                return typeInfo.Parse(token.Value<string>());
            return type == ValueTypes.MultiLingualText
                ? token.ToObject<MultiLingualText>(serializer).ToXml("mlText")
                : token.ToObject<XElement>(serializer);
        }
    }
}

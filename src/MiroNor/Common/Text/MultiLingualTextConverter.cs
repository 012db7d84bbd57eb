namespace MiroNor.Common.Text
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Writes a <see cref="MultiLingualText"/> as an array of { "Key": culture, "Value": translation }
    /// (the invariant translation has the empty culture) and reads it back; a plain string is read as the default translation.
    /// </summary>
    public sealed class MultiLingualTextConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MultiLingualText);
        }

        /// <summary>
        /// Anything that is not a MultiLingualText, null included, is written as a JSON null.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is MultiLingualText text))
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartArray();
            foreach (KeyValuePair<string, string> translation in text)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("Key");
                writer.WriteValue(translation.Key);
                writer.WritePropertyName("Value");
                writer.WriteValue(translation.Value);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Accepts null, a bare string or an array of Key/Value objects; any other token type
        /// throws JsonException.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            switch (token.Type)
            {
                case JTokenType.Null:
                    return null;
                case JTokenType.String:
                    return new MultiLingualText(token.Value<string>());
                case JTokenType.Array:
                    // Culture keys are compared ignoring case, so entries that differ only in case
                    // collapse and the last one wins.
                    var translations = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                    // Array elements that are not objects are skipped without error.
                    foreach (var entry in token.Children<JObject>())
                    {
                        if (!entry.TryGetValue("Key", StringComparison.OrdinalIgnoreCase, out var key))
                            throw new JsonException("Could not find property with name 'Key'");
                        // Property names match ignoring case. A null key becomes the empty
                        // culture, and a missing or null Value becomes an empty string.
                        translations[key.Value<string>() ?? ""] = entry.GetValue("Value", StringComparison.OrdinalIgnoreCase)?.Value<string>() ?? "";
                    }
                    return new MultiLingualText(translations);
                default:
                    throw new JsonException("Cannot read a MultiLingualText from " + token.Type);
            }
        }
    }
}

// ReSharper disable CheckNamespace

using System;
using Newtonsoft.Json;

namespace quadaRa.Core.Converter.Json
{
    /// <summary>
    /// Json.NET converter storing System.Version as its dotted string, e.g. version 1.2.3 written
    /// as "1.2.3".
    /// </summary>
    public class StringVersionConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var versionToConvert = (Version) value;
            writer.WriteValue(versionToConvert.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // JSON null and an empty string both read back as null.
            if (reader.TokenType == JsonToken.Null)
                return null;

            if (reader.TokenType == JsonToken.String)
            {
                var stringValue = reader.Value?.ToString();

                // Non-empty text goes to the Version constructor, which throws on malformed input
                // such as "abc".
                return string.IsNullOrEmpty(stringValue)
                    ? null
                    : new Version(stringValue);
            }

            // Any other token, such as a number, is rejected.
            throw new JsonSerializationException($"Unexpected token {reader.TokenType} when parsing System.Version.");
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches only the exact Version type.
            return objectType == typeof(Version);
        }
    }
}

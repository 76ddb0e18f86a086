using System;
using Newtonsoft.Json;

namespace quadaRa.Core.Converter.Json
{
    /// <summary>
    /// Reads a property declared with an interface type as the concrete type T; writing is left to
    /// the serializer.
    /// </summary>
    public class ConcreteTypeConverter<T> : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

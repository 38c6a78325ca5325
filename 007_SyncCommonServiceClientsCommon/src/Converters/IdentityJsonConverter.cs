/*
 * Serializes Identity values as single JSON strings and parses them back, turning null into JSON
 * null in both directions. Reading depends on Identity.Create accepting the text that ToString
 * produces, so the two must stay in step for a value to round-trip.
 */
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;
using System;

namespace Sync.Common.ServiceClients.Common.Converters
{
    internal class IdentityJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            if (!(value is Identity))
            {
                throw new JsonSerializationException("Expected Identity object value");
            }

            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Numbers, booleans, objects and arrays are all rejected, because only a string token
            // can hold an identity.
            if (reader.TokenType != JsonToken.String)
            {
                throw new JsonSerializationException(String.Format("Unexpected token or value when parsing identity. Token: {0}, Value: {1}", reader.TokenType, reader.Value));
            }

            try
            {
                return Identity.Create((string)reader.Value);
            }
            catch (Exception ex)
            {
                throw new JsonSerializationException(string.Format("Error parsing identity string: {0}", reader.Value), ex);
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Identity).IsAssignableFrom(objectType);
        }
    }
}

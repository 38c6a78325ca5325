/*
 * The string methods go through JsonConvert with Settings, and the stream methods go through the
 * shared Serializer built from the same Settings, so both paths apply the same converters and null
 * handling. Writing to a stream leaves it open for the caller, while reading from a stream closes
 * it. Arrays can also be read lazily, one element per step of the caller's enumeration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Sync.Common.Entities.Identities;
using Sync.Server.WebServices.Common.Dto;
using Sync.Server.WebServices.Common.Dto.MessageBus;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// JSON of the service calls: enums as their [EnumMember] strings, identities as their string values, null
    /// members left out, and server messages read into the <see cref="ServerMessage{TBody}"/> that their "type" names.
    /// </summary>
    public static class JsonSerializationHelper
    {
        /// <summary>
        /// Built once for the type. SerializeObject and DeserializeFromString use it directly, and
        /// Serializer is created from it.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter(), new IdentityConverter(), new ServerMessageConverter() }
        };

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static void SerializeToStream(Stream stream, object value)
        {
            // Writes UTF-8 without a byte order mark. The writer is flushed but not disposed,
            // because disposing it would close the caller's stream.
            var writer = new StreamWriter(stream, new UTF8Encoding(false));
            Serializer.Serialize(writer, value);
            writer.Flush();
        }

        public static T DeserializeFromString<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static T DeserializeFromStream<T>(Stream stream)
        {
            // Disposing the JsonTextReader closes the StreamReader and, with it, the stream,
            // because CloseInput defaults to true.
            using (var reader = new JsonTextReader(new StreamReader(stream)))
            {
                return Serializer.Deserialize<T>(reader);
            }
        }

        /// <summary>
        /// Reads a JSON array one element at a time, as the caller enumerates it.
        /// </summary>
        public static IEnumerable<T> ReadObjectsCollectionFromJson<T>(JsonTextReader reader)
        {
            // As an iterator, this runs nothing until the first MoveNext. A missing array start
            // throws at that point, and the reader is disposed when enumeration ends or the
            // enumerator is disposed.
            using (reader)
            {
                if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
                {
                    throw new JsonSerializationException("A JSON array was expected.");
                }

                // Deserialize leaves the reader on an element's last token, so the next Read
                // reaches the following element. For "[]", this Read finds EndArray and nothing is
                // yielded.
                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                {
                    yield return Serializer.Deserialize<T>(reader);
                }
            }
        }

        private class IdentityConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Identity).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var value = (string)reader.Value;
                // A JSON null and an empty string both yield null; any other string goes to
                // Identity.Create.
                return string.IsNullOrEmpty(value) ? null : Identity.Create(value);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }
        }

        private class ServerMessageConverter : JsonConverter
        {
            public override bool CanWrite
            {
                // With CanWrite false, writing falls back to the serializer's default handling, so
                // WriteJson is not reached.
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                // Only the exact interface type matches, so the ToObject calls below, which target
                // concrete generic types, do not re-enter this converter.
                return objectType == typeof(IServerMessage);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // The whole object is loaded first, so "type" can be read wherever it appears
                // before the body is deserialized.
                JObject message = JObject.Load(reader);
                var type = message["type"].ToObject<ServerMessageType>(serializer);

                switch (type)
                {
                    case ServerMessageType.FileSpaceEvent:
                    // File space events and client commands share the EventDto body.
                    case ServerMessageType.ClientCommand:
                        return message.ToObject<ServerMessage<EventDto>>(serializer);
                    case ServerMessageType.ClientFileStatus:
                        return message.ToObject<ServerMessage<ClientFileStatusReportDto>>(serializer);
                    case ServerMessageType.OrganizationEvent:
                        return message.ToObject<ServerMessage<OrganizationEventDto>>(serializer);
                    case ServerMessageType.PolicyEvent:
                        return message.ToObject<ServerMessage<PolicyEventDto>>(serializer);
                    default:
                        throw new JsonSerializationException("Unknown server message type: " + type);
                }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}

/*
 * Reads polymorphic JSON: it buffers the object, reads its "type" property, asks the subclass's
 * CreateDto for an empty instance of the matching class, then populates that instance from the
 * same buffered object. Writing is switched off, so serialization falls back to the default
 * contract.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sync.Common.Dtos
{
    public abstract class TypeJsonConverter<TDto, TTypeDto> : JsonConverter
    {
        private const string TypeProperty = "type";

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the whole object first lets "type" appear anywhere, even after the fields it
            // governs.
            JObject jsonObject = JObject.Load(reader);
            JToken typeToken = jsonObject[TypeProperty];

            if (typeToken == null)
            {
                throw new JsonSerializationException("Type is not specified.");
            }

            // The type is read with the caller's serializer, so its enum settings apply.
            var type = serializer.Deserialize<TTypeDto>(typeToken.CreateReader());
            TDto target = CreateDto(type);

            serializer.Populate(jsonObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TDto);
        }

        protected abstract TDto CreateDto(TTypeDto type);
    }
}

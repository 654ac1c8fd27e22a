/*
 * Writes APIStatus as its enum member name and reads it back from a string.
 */
using System;
using Newtonsoft.Json;

namespace SelbeRio.Interface.DRM.Code.V4.API.Serializable
{
    class APIStatusConverter : JsonConverter<APIStatus>
    {

        public override void WriteJson(JsonWriter writer, APIStatus value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        /// <summary>
        /// Accepts only a string token that Enum.TryParse parses case-sensitively, which includes
        /// numeric strings. Other token types and unparsable text throw JsonSerializationException.
        /// </summary>
        public override APIStatus ReadJson(JsonReader reader, Type objectType, APIStatus existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                if (Enum.TryParse(reader.Value?.ToString(), false, out APIStatus status))
                {
                    return status;
                }
            }
            throw new JsonSerializationException($"Invalid value for APIStatus: {reader.Value}");
        }

    }
}

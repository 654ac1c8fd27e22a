/*
 * Writes FingerprintType as its enum member name and reads it back from a string, in the same way
 * as the APIStatus converter.
 */
using System;
using Newtonsoft.Json;
using SelbeRio.Common.Logging;

namespace SelbeRio.Interface.DRM.Code.V4.Fingerprint
{
    [MustUseEDULogger]
    public class FingerprintTypeConverter : JsonConverter<FingerprintType>
    {

        public override void WriteJson(JsonWriter writer, FingerprintType value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        /// <summary>
        /// Accepts only a string token that Enum.TryParse parses case-sensitively, so "MAC_ID"
        /// works, and numeric strings are accepted too. "mac_id" or a JSON number throws
        /// JsonSerializationException.
        /// </summary>
        public override FingerprintType ReadJson(JsonReader reader, Type objectType, FingerprintType existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                if (Enum.TryParse(reader.Value?.ToString(), false, out FingerprintType fingerprintType))
                {
                    return fingerprintType;
                }
            }
            throw new JsonSerializationException($"Invalid value for FingerprintType: {reader.Value}");
        }

    }
}

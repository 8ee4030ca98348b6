/*
 * External reader kinds, read from and written to JSON by name, not by value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExternalReaderTypes
    {
        NONE = 0,
        MIFARE = 1,
        RFID = 2,
    }
}

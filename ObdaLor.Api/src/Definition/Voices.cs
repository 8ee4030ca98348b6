/*
 * Voice choices, carried in JSON as names such as "USER_DEFINED" rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Voices
    {
        FEMALE = 0,
        MALE = 1,
        USER_DEFINED = 2,
    }
}

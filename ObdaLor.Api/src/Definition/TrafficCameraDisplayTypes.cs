/*
 * What picture to show with a traffic record; serialised to JSON by member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TrafficCameraDisplayTypes
    {
        NONE = 0,
        TAKEN_PICTURE = 1,
        PROFILE_PICTURE = 2,
    }
}

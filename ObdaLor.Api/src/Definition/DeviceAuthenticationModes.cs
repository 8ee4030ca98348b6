/*
 * Where device authentication happens; JSON holds the names, such as "SERVER_TERMINAL", rather
 * than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceAuthenticationModes
    {
        TERMINAL = 0,
        SERVER = 1,
        SERVER_TERMINAL = 2,
    }
}

/*
 * Wi-Fi addressing modes, read from and written to JSON as their names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WifiSettingTypes
    {
        STATIC = 0,
        DHCP = 1,
        NONE = 2,
    }
}

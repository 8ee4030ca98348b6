/*
 * LAN addressing mode, serialised as "STATIC_IP" or "DHCP" text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LanSettingTypes
    {
        STATIC_IP = 0,
        DHCP = 1,
    }
}

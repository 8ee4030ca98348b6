/*
 * Network quality profiles, given in JSON by a name such as "MOBILE_INTERNET".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Qos
    {
        LOCAL = 0,
        FAST_INTERNET = 1,
        MOBILE_INTERNET = 2,
    }
}

/*
 * Fingerprint template formats; the StringEnumConverter makes JSON carry names such as "ISO_500".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FingerprintTemplateTypes
    {
        CALVITRO = 0,
        ISO_500 = 1,
        ISO_600 = 2,

    }
}

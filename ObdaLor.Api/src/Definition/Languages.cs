/*
 * Interface languages; JSON carries the names, such as "ZH_TW", not their numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Languages
    {
        FA = 0,
        EN = 1,
        ZH_TW = 2,
    }
}

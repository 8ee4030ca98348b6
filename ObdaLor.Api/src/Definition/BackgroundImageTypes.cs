/*
 * Background image kinds; Json.NET writes them as names such as "WALLPAPER", not numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObdaLor.Api.Definition
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BackgroundImageTypes
    {
        IMAGE = 0,
        WALLPAPER = 1,
        NONE = 2,
    }
}

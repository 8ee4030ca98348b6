/*
 * Stores one fingerprint template for a user, along with its index and quality, under
 * underscore-prefixed JSON names set by the Json.NET attributes. The id-only constructor leaves
 * user, index, quality and template at their defaults.
 */
using Newtonsoft.Json;
using System;

namespace ObdaLor.Api.Models
{
    public class FingerprintModel
    {
        public FingerprintModel()
        {

        }

        public FingerprintModel(long id)
        {
            Id = id;
        }

        public FingerprintModel(long id, long userId, int index, int quality, byte[] template)
        {
            Id = id;
            UserId = userId;
            Index = index;
            Quality = quality;
            Template = template;
        }

        [JsonProperty(PropertyName = "_id")]
        public long Id { get; set; }

        [JsonProperty(PropertyName = "_userId")]
        public long UserId { get; set; }

        [JsonProperty(PropertyName = "_index")]
        public int Index { get; set; }

        [JsonProperty(PropertyName = "_quality")]
        public int Quality { get; set; }

        [JsonProperty(PropertyName = "_template")]
        public byte[] Template { get; set; }
    }
}

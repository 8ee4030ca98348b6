/*
 * Stores a face template and an optional image for a user under the face's own id. The
 * JsonProperty attributes make Json.NET read and write the underscore-prefixed names, such as _id
 * and _faceTemplate, instead of the property names.
 */
using Newtonsoft.Json;

namespace ObdaLor.Api.Models
{
    public class FaceModel
    {
        public FaceModel()
        {
        }

        public FaceModel(long id)
        {
            Id = id;
        }

        public FaceModel(long id, long userId, byte[] template)
        {
            Id = id;
            UserId = userId;
            Template = template;
        }

        public FaceModel(long id, long userId, byte[] template, byte[] image)
        {
            Id = id;
            UserId = userId;
            Template = template;
            Image = image;
        }

        [JsonProperty(PropertyName = "_id")]
        public long Id { get; set; }

        [JsonProperty(PropertyName = "_userId")]
        public long UserId { get; set; }

        [JsonProperty(PropertyName = "_faceTemplate")]
        public byte[] Template { get; set; }

        /// <summary>
        /// Json.NET writes byte arrays as base64 strings, and writes null when an image was never
        /// set, as in the three-argument constructor.
        /// </summary>
        [JsonProperty(PropertyName = "_faceImage")]
        public byte[] Image { get; set; }
    }
}

/*
 * Carries a user id and up to two face images for enrollment. The shorter constructors leave
 * unused image properties null, so code reading this object must handle a missing second image or
 * missing both images.
 */
namespace ObdaLor.Api.Models
{
    public class FaceEnrollModel
    {
        public FaceEnrollModel()
        {
        }

        public FaceEnrollModel(long userId)
        {
            UserId = userId;
        }

        public FaceEnrollModel(long userId, byte[] faceImage1)
        {
            UserId = userId;
            FaceImage1 = faceImage1;
        }

        public FaceEnrollModel(long userId, byte[] faceImage1, byte[] faceImage2)
        {
            UserId = userId;
            FaceImage1 = faceImage1;
            FaceImage2 = faceImage2;
        }

        public long UserId { get; set; }
        public byte[] FaceImage1 { get; set; }
        public byte[] FaceImage2 { get; set; }
    }
}

/*
 * Reports whether a user was verified. Device has no constructor parameter and stays zero until it
 * is set.
 */
namespace ObdaLor.Api.Models
{
    public class RemoteAuthResponseContainer
    {
        public RemoteAuthResponseContainer(long userId, bool verified)
        {
            UserId = userId;
            Verified = verified;
        }

        public long UserId { get; set; }
        public int Device { get; set; }
        public bool Verified { get; set; }
    }
}

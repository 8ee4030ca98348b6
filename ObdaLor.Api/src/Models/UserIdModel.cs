/*
 * Wraps a single user id in a settable property that defaults to zero.
 */
namespace ObdaLor.Api.Models
{
    public class UserIdModel
    {
        public UserIdModel()
        {
        }

        public UserIdModel(long userId)
        {
            UserId = userId;
        }

        public long UserId { get; set; }
    }
}

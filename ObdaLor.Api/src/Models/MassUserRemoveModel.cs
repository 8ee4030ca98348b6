/*
 * Carries a set of user ids as a long array, keeping the array reference it is given.
 */
namespace ObdaLor.Api.Models
{
    public class MassUserRemoveModel
    {
        public MassUserRemoveModel()
        {

        }

        public MassUserRemoveModel(long[] userIds)
        {
            UserIds = userIds;
        }

        public long[] UserIds { get; set; }
    }
}

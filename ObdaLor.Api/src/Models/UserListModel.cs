/*
 * Holds an array of user ids; the parameterless constructor leaves it null until set.
 */
using System.ComponentModel.DataAnnotations;

namespace ObdaLor.Api.Models
{
    public class UserListModel
    {
        public UserListModel()
        {
        }

        public UserListModel(long[] userIds)
        {
            UserIds = userIds;
        }


        public long[] UserIds { get; set; }
    }
}

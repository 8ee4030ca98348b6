/*
 * Wraps an array of UserInfoModel entries so that several users travel in one object.
 */
namespace ObdaLor.Api.Models
{
    public class MassUserInfoModel
    {
        public MassUserInfoModel()
        {
        }

        public MassUserInfoModel(UserInfoModel[] userInfoModels)
        {
            UserInfoModels = userInfoModels;
        }

        public UserInfoModel[] UserInfoModels { get; set; }
    }
}

/*
 * Wraps an array of UserInfoSummaryModel entries so that summaries of several users travel
 * together in one object.
 */
namespace ObdaLor.Api.Models
{
    public class MassUserInfoSummaryModel
    {
        public MassUserInfoSummaryModel()
        {

        }

        public MassUserInfoSummaryModel(UserInfoSummaryModel[] userInfoSummaryModels)
        {
            UserInfoSummaryModels = userInfoSummaryModels;
        }

        public UserInfoSummaryModel[] UserInfoSummaryModels { get; set; }
    }
}

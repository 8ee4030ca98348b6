using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a full user-information reply. The parameterless constructor leaves the model
    /// null and Result false.
    /// </summary>
    public class UserInfoEventArgs : EventArgs
    {
        public UserInfoEventArgs()
        {
            
        }
        /// <summary>
        ///     Constructor of UserInfoEventArgs
        /// </summary>
        /// <param name="userInfoModel">
        ///     User detail properties, <see cref="UserInfoModel" />.
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public UserInfoEventArgs(UserInfoModel userInfoModel, bool result)
        {
            // Model and Result are set independently of each other.
            UserInfoModel = userInfoModel;
            Result        = result;
        }
        /// <value>
        ///     User detail properties, <see cref="UserInfoModel" />.
        /// </value>
        public UserInfoModel UserInfoModel { get; set;}

        /// <value>
        ///     Result of the operation.
        /// </value>
        public bool Result { get; set;}
    }
}

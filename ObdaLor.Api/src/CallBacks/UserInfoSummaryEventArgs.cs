using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a user summary reply. Each constructor below leaves unset members at their
    /// defaults.
    /// </summary>
    public class UserInfoSummaryEventArgs : EventArgs
    {
        public UserInfoSummaryEventArgs()
        {
            
        }
        /// <summary>
        ///     Constructor of UserInfoSummaryEventArgs
        /// </summary>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public UserInfoSummaryEventArgs(bool result)
        {
            // The summary model stays null here; use this form when only the outcome is known.
            Result = result;
        }

        /// <summary>
        /// Result stays false here, so it cannot be read as failure when this form is used.
        /// </summary>
        public UserInfoSummaryEventArgs(UserInfoSummaryModel userInfoSummaryModel)
        {
            UserInfoSummaryModel = userInfoSummaryModel;
        }
        /// <summary>
        ///     Constructor of UserInfoSummaryEventArgs
        /// </summary>
        /// <param name="userInfoSummaryModel">
        ///     User detail properties summary, <see cref="UserInfoSummaryModel" />.
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public UserInfoSummaryEventArgs(UserInfoSummaryModel userInfoSummaryModel, bool result)
        {
            // Sets both, so Result is meaningful only with this form.
            UserInfoSummaryModel = userInfoSummaryModel;
            Result               = result;
        }
        /// <value>
        ///     User detail properties summary, <see cref="UserInfoSummaryModel" />.
        /// </value>
        public UserInfoSummaryModel UserInfoSummaryModel { get; set;}

        /// <value>
        ///     Result of the operation.
        /// </value>
        public bool Result { get; set;}
    }

}

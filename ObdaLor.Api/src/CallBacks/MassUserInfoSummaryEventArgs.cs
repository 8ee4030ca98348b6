using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a bulk user summary reply. The constructors below each leave the unset member
    /// at its default.
    /// </summary>
    public class MassUserInfoSummaryEventArgs : EventArgs
    {
        public MassUserInfoSummaryEventArgs()
        {
            
        }
        /// <summary>
        ///     Constructor of MassUserInfoSummaryEventArgs
        /// </summary>
        /// <param name="users">
        ///     <see cref="MassUserInfoSummaryModel" />
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public MassUserInfoSummaryEventArgs(MassUserInfoSummaryModel users, bool result)
        {
            Users  = users;
            Result = result;
        }
        
        
        /// <summary>
        /// Users stays null; use this form when only the outcome is known.
        /// </summary>
        public MassUserInfoSummaryEventArgs(bool result)
        {
            Result = result;
        }

        /// <summary>
        /// Result stays false here, so a false Result alone does not mean failure.
        /// </summary>
        public MassUserInfoSummaryEventArgs(MassUserInfoSummaryModel users)
        {
            Users = users;
        }

        /// <summary>
        ///     List of users.
        /// </summary>
        public MassUserInfoSummaryModel Users { get; set;}

        /// <summary>
        ///     Whether the operation was a success.
        /// </summary>
        public bool Result { get; set;}
    }
}

using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a bulk user-information reply. Users and Result are set independently.
    /// </summary>
    public class MassUserInfoEventArgs: EventArgs
    {
        public MassUserInfoEventArgs()
        {
        }

        public MassUserInfoEventArgs(MassUserInfoModel users, bool result)
        {
            Users = users;
            Result= result;
        }

        /// <summary>
        ///     List of users.
        /// </summary>
        public MassUserInfoModel Users { get; set;}

        /// <summary>
        ///     Whether the operation was a success.
        /// </summary>
        public bool Result { get; set;}
    }
}

using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a user-list reply. The parameterless constructor leaves the model null and
    /// Result false.
    /// </summary>
    public class UserListEventArgs : EventArgs
    {
        public UserListEventArgs()
        {
            
        }
        
        /// <summary>
        ///     Constructor of UserListEventArgs
        /// </summary>
        /// <param name="userListModel">
        ///     <see cref="UserListModel" />
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public UserListEventArgs(UserListModel userListModel, bool result)
        {
            // Result and model are set independently of each other.
            Result        = result;
            UserListModel = userListModel;
        }
        /// <value>
        ///     <see cref="UserListModel" />
        /// </value>
        public UserListModel UserListModel { get; set;}

        /// <value>
        ///     Result of the operation.
        /// </value>
        public bool Result { get; set;}
    }

}

using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for an action on one user of a terminal.
    /// </summary>
    public class UserActionEventArgs: EventArgs
    {
        public UserActionEventArgs()
        {
        }

        /// <summary>
        ///     Constructor of UserActionEventArgs
        /// </summary>
        /// <param name="userId">
        ///     User ID, <see cref="UserIdModel" />.
        /// </param>
        /// <param name="terminalName">
        ///     Terminal Name
        /// </param>
        public UserActionEventArgs(UserIdModel userId, string terminalName)
        {
            // Result stays false with this constructor even when the action succeeded, so check
            // which constructor was used.
            UserId = userId;
            TerminalName = terminalName;
        }
        
        /// <summary>
        ///     Constructor of UserActionEventArgs
        /// </summary>
        /// <param name="userId">
        ///     User ID, <see cref="UserIdModel" />.
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        /// <param name="terminalName">
        ///     Terminal Name
        /// </param>
        public UserActionEventArgs(UserIdModel userId, bool result, string terminalName)
        {
            // Use this form when the outcome of the action is known.
            UserId = userId;
            Result = result;
            TerminalName = terminalName;
        }
        /// <value>
        ///     User Id, <see cref="UserIdModel" />.
        /// </value>
        public UserIdModel UserId { get; set;}
        
        /// <value>
        ///     Result of the operation.
        /// </value>
        public bool Result { get; set;}
        /// <value>
        ///     Terminal Name
        /// </value>
        public string TerminalName { get; set; }
    }
}

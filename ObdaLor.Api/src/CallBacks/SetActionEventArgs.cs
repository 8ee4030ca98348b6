using System;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for the outcome of a set operation on a named terminal.
    /// </summary>
    public class SetActionEventArgs : EventArgs
    {
        public SetActionEventArgs()
        {
            
        }
        /// <summary>
        ///     Constructor of SetActionEventArgs
        /// </summary>
        /// <param name="name">
        ///     Terminal Name
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public SetActionEventArgs(string name, bool result)
        {
            // The name argument is stored in TerminalName.
            Result       = result;
            TerminalName = name;
        }
        /// <summary>
        ///     Whether the operation was a success.
        /// </summary>
        public bool Result { get; set;}

        /// <summary>
        ///     Terminal Name
        /// </summary>
        public string TerminalName { get; set; }
    }
}

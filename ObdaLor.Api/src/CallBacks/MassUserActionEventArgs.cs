using System;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a bulk user operation on one terminal, carrying its name and outcome.
    /// </summary>
    public class MassUserActionEventArgs: EventArgs
    {
        public MassUserActionEventArgs()
        {
        }

        /// <summary>
        /// Result defaults to false when the parameterless constructor is used.
        /// </summary>
        public MassUserActionEventArgs(string terminalName, bool result)
        {
            TerminalName = terminalName;
            Result       = result;
        }
        /// <summary>
        ///     Terminal Name
        /// </summary>
        public string TerminalName { get; set;}

        /// <summary>
        ///     Whether the operation was a success.
        /// </summary>
        public bool Result { get; set;}
    }
}

/*
 * Event payload reporting whether a remote card operation succeeded, along with the card involved
 * and an optional integer request code.
 */
using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    public class RemoteHardwareCardEventArgs: EventArgs
    {
        public RemoteHardwareCardEventArgs()
        {
        }

        public RemoteHardwareCardEventArgs(bool result, int requestCode, RemoteHardwareCard card)
        {
            Result = result;
            RequestCode = requestCode;
            Card = card;
        }

		public RemoteHardwareCardEventArgs(bool result, RemoteHardwareCard card)
        {
            Result = result;
            Card = card;
        }
        /// <summary>
        ///     Whether the operation was a success.
        /// </summary>
        public bool Result { get; set;}
        /// <summary>
        /// Stays 0 unless the three-argument constructor or the setter supplies it; the
        /// two-argument constructor leaves it at its default.
        /// </summary>
        public int RequestCode { get; set;}

        /// <summary>
        ///     Card.
        /// </summary>
        public RemoteHardwareCard Card { get; set;}
    }
}

/*
 * Event payload reporting whether a remote fingerprint operation succeeded, with the fingerprint
 * involved and an optional integer request code. All properties can be set after construction.
 */
using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    public class RemoteHardwareFingerprintEventArgs : EventArgs
    {
        public RemoteHardwareFingerprintEventArgs() : base()
        {
        }

        public RemoteHardwareFingerprintEventArgs(bool result, RemoteHardwareFingerprint fingerprint)
        {
            Result = result;
            Fingerprint = fingerprint;
        }

        public RemoteHardwareFingerprintEventArgs(bool result, int requestCode, RemoteHardwareFingerprint fingerprint)
        {
            Result = result;
            RequestCode = requestCode;
            Fingerprint = fingerprint;
        }

        /// <summary>
        ///     Whether the operation was a success.
        /// </summary>
        public bool Result { get; set;}
        /// <summary>
        /// Stays 0 unless the three-argument constructor or the setter supplies it; the
        /// two-argument constructor leaves it unset.
        /// </summary>
        public int RequestCode { get; set;}

        /// <summary>
        ///     Fingerprint.
        /// </summary>
        public RemoteHardwareFingerprint Fingerprint { get; set;}
    }
}

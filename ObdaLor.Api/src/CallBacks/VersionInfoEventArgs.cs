using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a version reply. The parameterless constructor leaves the model null and
    /// Result false.
    /// </summary>
    public class VersionInfoEventArgs: EventArgs
    {
        public VersionInfoEventArgs()
        {
        }
        /// <summary>
        ///     Constructor of VersionInfoEventArgs.
        /// </summary>
        /// <param name="versionInfo">
        ///     <see cref="VersionInfoModel" />
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public VersionInfoEventArgs(VersionInfoModel versionInfo, bool result)
        {
            // Result and model are set independently of each other.
            Result           = result;
            VersionInfoModel = versionInfo;
        }
        /// <value>
        ///     Result of the operation.
        /// </value>
        public bool Result { get; set;}

        /// <value>
        ///     <see cref="VersionInfoModel" />
        /// </value>
        public VersionInfoModel VersionInfoModel { get; set;}
    }   
}

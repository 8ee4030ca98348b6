using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a device-log reply. When Result is false the model may hold nothing useful.
    /// </summary>
    public class DeviceLogEventArgs: EventArgs
    {
        /// <summary>
        ///     Constructor of DeviceLogEventArgs.
        /// </summary>
        public DeviceLogEventArgs()
        {
            
        }
        /// <summary>
        ///     Constructor of DeviceLogEventArgs.
        /// </summary>
        /// <param name="deviceLogModel">
        ///     <see cref="DeviceLogModel" />
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public DeviceLogEventArgs(DeviceLogModel deviceLogModel, bool result)
        {
            // Result and model are set independently; nothing ties a false result to a null model.
            Result         = result;
            DeviceLogModel = deviceLogModel;
        }
        /// <value>
        ///     Result of the operation.
        /// </value>
        public bool Result { get; set;}

        /// <value>
        ///     <see cref="DeviceLogModel" />
        /// </value>
        public DeviceLogModel DeviceLogModel { get; set;}
    }
}

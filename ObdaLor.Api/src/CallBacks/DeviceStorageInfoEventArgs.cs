using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a storage-information reply. The parameterless constructor leaves the model
    /// null for later assignment.
    /// </summary>
    public class DeviceStorageInfoEventArgs : EventArgs
    {
        /// <summary>
        ///     Constructor of DeviceStorageInfoEventArgs.
        /// </summary>
        public DeviceStorageInfoEventArgs()
        {

        }
        /// <summary>
        ///     Constructor of DeviceStorageInfoEventArgs.
        /// </summary>
        /// <param name="deviceStorageModel">
        ///     <see cref="DeviceStorageModel" />
        /// </param>
        public DeviceStorageInfoEventArgs(DeviceStorageModel deviceStorageModel)
        {
            // Stored as given, with no null check.
            DeviceStorageModel = deviceStorageModel;
        }
        /// <value>
        ///     <see cref="DeviceStorageModel" />
        /// </value>
        public DeviceStorageModel DeviceStorageModel { get; set; }
    }
}

using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a device-information reply. The only constructor requires the model, though
    /// null is accepted.
    /// </summary>
    public class DeviceInfoEventArgs: EventArgs
    {
        /// <summary>
        ///     Constructor of DeviceInfoEventArgs.
        /// </summary>
        /// <param name="deviceInfo">
        ///     <see cref="DeviceInfoModel" />
        /// </param>
        public DeviceInfoEventArgs(DeviceInfoModel deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        /// <value>
        ///     <see cref="DeviceInfoModel" />
        /// </value>
        public DeviceInfoModel DeviceInfo { get; set;}
    }
}

using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a serial-number reply. The parameterless constructor leaves the model null.
    /// </summary>
    public class DeviceSerialEventArgs: EventArgs
    {
        /// <summary>
        ///     Constructor of DeviceSerialEventArgs.
        /// </summary>
        public DeviceSerialEventArgs()
        {
            
        }
        /// <summary>
        ///     Constructor of DeviceSerialEventArgs.
        /// </summary>
        /// <param name="deviceSerialModel">
        ///     <see cref="DeviceSerialModel" />
        /// </param>
        public DeviceSerialEventArgs(DeviceSerialModel deviceSerialModel)
        {
            // Stored as given, with no null check.
            DeviceSerialModel = deviceSerialModel;
        }
        
        /// <value>
        ///     <see cref="DeviceSerialModel" />
        /// </value>
        public DeviceSerialModel DeviceSerialModel { get; set;}
    }
}

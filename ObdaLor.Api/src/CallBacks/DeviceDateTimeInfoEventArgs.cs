using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a terminal date/time reply. The parameterless constructor leaves the model
    /// null until it is assigned.
    /// </summary>
    public class DeviceDateTimeInfoEventArgs : EventArgs
    {
        /// <summary>
        ///     Constructor of DeviceDateTimeInfoEventArgs.
        /// </summary>
        public DeviceDateTimeInfoEventArgs()
        {
        }

        /// <summary>
        ///     Constructor of DeviceDateTimeInfoEventArgs.
        /// </summary>
        /// <param name="deviceDateTimeInfoModel">
        ///     <see cref="DeviceDateTimeInfoModel" />
        /// </param>
        public DeviceDateTimeInfoEventArgs(DeviceDateTimeInfoModel deviceDateTimeInfoModel)
        {
            // The model is stored as given; null is not checked.
            DeviceDateTimeInfoModel = deviceDateTimeInfoModel;
        }

        /// <value>
        ///     <see cref="DeviceDateTimeInfoModel" />
        /// </value>
        public DeviceDateTimeInfoModel DeviceDateTimeInfoModel { get; set;}

    }

}

using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a device-settings reply. The parameterless constructor leaves the settings
    /// null and Result false.
    /// </summary>
    public class TiaraSettingsEventArgs : EventArgs
    {
        /// <summary>
        ///     Constructor for getting device settings result
        /// </summary>
        public TiaraSettingsEventArgs()
        {
            
        }
        /// <summary>
        ///     Constructor for getting device settings result
        /// </summary>
        /// <param name="tiaraSettings">
        ///     Device Settings <see cref="TiaraSettingsModel" />.
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public TiaraSettingsEventArgs(TiaraSettingsModel tiaraSettings, bool result)
        {
            // Settings and Result are set independently; a false result may still carry a model.
            TiaraSettings = tiaraSettings;
            Result        = result;
        }
        /// <value>
        ///     Device Settings
        /// </value>
        public TiaraSettingsModel TiaraSettings { get; set;}

        /// <value>
        ///     Result of the operation.
        /// </value>
        public bool Result { get; set;}
    }
}

using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for a traffic-log reply. The parameterless constructor leaves Result false and
    /// the model null.
    /// </summary>
    public class LogRequestEventArgs: EventArgs
    {
        public LogRequestEventArgs()
        {
            
        }
        /// <summary>
        ///     Constructor of LogRequestEventArgs.
        /// </summary>
        /// <param name="trafficLogModel">
        ///     <see cref="TrafficLogModel" />
        /// </param>
        /// <param name="result">
        ///     Result of the operation.
        /// </param>
        public LogRequestEventArgs(TrafficLogModel trafficLogModel, bool result)
        {
            // Result and model are set independently of each other.
            Result          = result;
            TrafficLogModel = trafficLogModel;
        }
        /// <value>
        ///     Result of the operation.
        /// </value>
        public bool Result { get; set;}

        /// <value>
        ///     <see cref="TrafficLogModel" />
        /// </value>
        public TrafficLogModel TrafficLogModel { get; set;}
    }
}

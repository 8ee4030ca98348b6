using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{
    /// <summary>
    /// Event data for one live traffic record from a terminal. The model is required by the only
    /// constructor.
    /// </summary>
    public class LiveTrafficEventArgs: EventArgs
    {
        /// <summary>
        ///     Constructor of LiveTrafficEventArgs.
        /// </summary>
        /// <param name="liveTraffic">
        ///     <see cref="LiveTrafficModel" />
        /// </param>
        public LiveTrafficEventArgs(LiveTrafficModel liveTraffic)
        {
            LiveTraffic = liveTraffic;
        }

        /// <value>
        ///     <see cref="LiveTrafficModel" />
        /// </value>
        public LiveTrafficModel LiveTraffic { get; set;}
    }

}

using System.Net;

namespace ObdaLor.Protocol
{
    /// <summary>
    /// Settings of the device server, shared through Instance.
    /// </summary>
    public class TiaraSettings
    {
        public static TiaraSettings Instance { get; } = new TiaraSettings();

        /// <summary>
        /// Port of the plain listener.
        /// </summary>
        public int Port { get; set; } = 1883;

        /// <summary>
        /// Address the listeners bind to; every interface unless set.
        /// </summary>
        public IPAddress ListenAddress { get; set; } = IPAddress.Any;

        /// <summary>
        /// Milliseconds an update waits for the terminal to acknowledge a chunk before it fails.
        /// </summary>
        public int UpdateAckTimeout { get; set; } = 60000;
    }
}

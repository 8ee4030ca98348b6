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
    }
}

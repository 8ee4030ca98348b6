using System;
using System.Net;

namespace ObdaLor.Protocol.Communication
{
    /// <summary>
    /// Listener that hands each accepted connection to the broker.
    /// </summary>
    public interface ITiaraCommunicationLayer
    {
        event Action<TiaraClient> ClientConnected;

        void Start(IPAddress listenAddress);

        void Stop();
    }
}

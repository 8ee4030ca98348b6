using System;

namespace ObdaLor.Protocol.Communication
{
    /// <summary>
    /// Listener that hands each accepted connection to the broker.
    /// </summary>
    public interface ITiaraCommunicationLayer
    {
        event Action<TiaraClient> ClientConnected;

        void Start();

        void Stop();
    }
}

/*
 * Wraps one accepted TCP connection and its stream for the broker. Send writes whole packets under
 * a lock, and Close marks the client disconnected and closes both the stream and the socket. The
 * broker fills in ClientId, IsConnected and Subscriptions as the session proceeds.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ObdaLor.Protocol.Intermediates;
using ObdaLor.Protocol.Net;

namespace ObdaLor.Protocol
{
    /// <summary>
    /// One terminal connection to the broker; its client id is the terminal name.
    /// </summary>
    public class TiaraClient
    {
        private readonly TcpClient tcpClient;
        private readonly object writeLock = new object();

        public TiaraClient(TcpClient tcpClient, Stream stream)
        {
            this.tcpClient = tcpClient;
            Stream = stream;
            // Read once at construction, so it stays available after the socket closes.
            RemoteEndPoint = tcpClient.Client.RemoteEndPoint as IPEndPoint;
        }

        public string ClientId { get; internal set; }
        public bool IsConnected { get; internal set; }
        public IPEndPoint RemoteEndPoint { get; }
        public ClientHwGenerations ClientGeneration { get; set; }

        internal Stream Stream { get; }

        /// <summary>
        /// Topic filters the terminal subscribed to.
        /// </summary>
        internal ConcurrentDictionary<string, byte> Subscriptions { get; } = new ConcurrentDictionary<string, byte>();

        internal void Send(MqttPacket packet)
        {
            var bytes = packet.ToBytes();
            // The client's own session and Deliver calls from other threads can send at the same
            // time; the lock keeps each packet's bytes together.
            lock (writeLock)
            {
                Stream.Write(bytes, 0, bytes.Length);
                Stream.Flush();
            }
        }

        internal void Close()
        {
            // Cleared first, so Deliver stops picking this client.
            IsConnected = false;
            Stream.Close();
            tcpClient.Close();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace App.Networking
{
    /// <summary>
    /// A TCP server: each accepted socket becomes a ClientConnection with a fresh id, what the
    /// connections report comes back here tagged with that id and goes out as events, and data is
    /// sent to a connection by its id.
    /// </summary>
    internal class ConnectionManager
    {
        private readonly Dictionary<string, ClientConnection> connections = new Dictionary<string, ClientConnection>();
        private TcpListener listener;
        private int lastId;

        internal event Action<string, int, string> ConnectionStatus;
        internal event Action<string, byte[], bool> DataIn;
        internal event Action<string, int, string> Error;
        internal event Action<string, int, string> Message;
        internal event Action<string> Disconnected;

        /// <summary>
        /// Listens on address and port (0: a free port) and returns the port.
        /// </summary>
        internal int Start(string address, int port)
        {
            listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            TcpListener accepting = listener;
            new Thread(() => Accept(accepting)) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void Accept(TcpListener accepting)
        {
            try
            {
                while (true)
                {
                    Socket socket = accepting.AcceptSocket();
                    ClientConnection connection = new ClientConnection(this, socket, null, "" + Interlocked.Increment(ref lastId));
                    lock (connections)
                    {
                        connections[connection.GetId()] = connection;
                    }
                    connection.Begin(null, null);
                }
            }
            catch (Exception error) when (error is SocketException || error is ObjectDisposedException || accepting != listener)
            {
                // Stop() closed the listener; whatever the closed listener throws then ends the loop.
            }
        }

        internal void Send(string id, byte[] data)
        {
            ClientConnection connection;
            lock (connections)
            {
                connection = connections[id];
            }
            connection.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Stops listening and closes every connection without reporting.
        /// </summary>
        internal void Stop()
        {
            TcpListener stopping = listener;
            listener = null;
            stopping.Stop();
            lock (connections)
            {
                foreach (ClientConnection connection in connections.Values)
                {
                    connection.Close();
                }
                connections.Clear();
            }
        }

        internal void RaiseConnectionStatus(string id, int code, string text)
        {
            ConnectionStatus?.Invoke(id, code, text);
        }

        internal void RaiseDisconnected(string id)
        {
            lock (connections)
            {
                connections.Remove(id);
            }
            Disconnected?.Invoke(id);
        }

        internal void RaiseDataIn(object id, byte[] data, bool eol)
        {
            DataIn?.Invoke((string)id, data, eol);
        }

        internal void RaiseError(string id, int code, string text)
        {
            Error?.Invoke(id, code, text);
        }

        internal void RaiseMessage(string id, int code, string text)
        {
            Message?.Invoke(id, code, text);
        }
    }
}

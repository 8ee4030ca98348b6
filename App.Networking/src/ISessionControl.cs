using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace App.Networking
{
    /// <summary>
    /// Switches of a connection: SetKeepAlive keeps an idle connection alive, SetNoDelay sends small writes at once.
    /// </summary>
    internal interface IConnectionControl
    {
        void SetKeepAlive(bool value);
        void SetNoDelay(bool value);
    }

    /// <summary>
    /// The core of a connection, a class despite its name: a socket, or a pair of streams, with a
    /// receive loop on its own thread, and the clock of a blocking operation. The callbacks report
    /// by role, whatever their names say: NotifyStatus when receiving starts, SendBytes with each
    /// piece received (flag: it ends a line), NotifyError with a failure, NotifyMessage with the
    /// reason the connection ended and then Disconnect. Nothing is reported after Close().
    /// </summary>
    internal abstract class ISessionControl : ProtocolBase, IConnectionControl
    {
        protected object owner;
        private readonly Socket socket;
        private readonly string description = "";
        private volatile Stream input;
        private volatile Stream output;
        private DateTime deadline = DateTime.MaxValue;
        /// <summary>Seconds a blocking operation waits without progress.</summary>
        internal int Timeout = 60;
        /// <summary>Close streams handed in by the caller once they are done with.</summary>
        internal bool CloseStreams = true;

        protected ISessionControl(object owner, Socket socket, object state)
        {
            this.owner = owner;
            this.socket = socket;
            if (socket != null)
            {
                description = socket.RemoteEndPoint.ToString();
            }
        }

        /// <summary>
        /// Starts receiving: from the socket when there is one, else from input, writing to output.
        /// </summary>
        protected internal void Begin(Stream input, Stream output)
        {
            if (socket != null) input = output = new NetworkStream(socket, true);
            this.input = input;
            this.output = output;
            NotifyStatus(0, "Connected.");
            new Thread(() => Receive(input)) { IsBackground = true }.Start();
        }

        private void Receive(Stream from)
        {
            string reason = "Connection closed by the remote host.";
            Exception failure = null;
            try
            {
                byte[] buffer = new byte[65536];
                int count;
                while ((count = from.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] data = new byte[count];
                    Array.Copy(buffer, data, count);
                    SendBytes(data, data[count - 1] == '\n');
                }
            }
            catch (Exception error)
            {
                failure = error;
                reason = error.Message;
            }
            if (from != input) return;
            Close();
            if (failure != null)
            {
                SocketException socketError = failure.InnerException as SocketException;
                NotifyError(socketError != null ? socketError.ErrorCode : 0, failure.Message);
            }
            NotifyMessage(0, reason);
            Disconnect();
        }

        protected internal void Write(byte[] data, int offset, int count)
        {
            try
            {
                Stream to = output;
                if (to == null) throw new IOException("Not connected.");
                to.Write(data, offset, count);
                to.Flush();
            }
            catch (Exception error) when (error is IOException || error is ObjectDisposedException)
            {
                throw new SftpException(32000, "Connection closed unexpectedly: " + error.Message);
            }
        }

        /// <summary>
        /// Stops receiving and closes the streams (and the socket) without reporting.
        /// </summary>
        protected internal void Close()
        {
            Stream from = input;
            Stream to = output;
            input = null;
            output = null;
            if (to != null) to.Close();
            if (from != null && from != to) from.Close();
        }

        /// <summary>
        /// Sends the whole of stream, then closes it when CloseStreams is set.
        /// </summary>
        internal void SendStream(IFileStream stream)
        {
            byte[] buffer = new byte[65536];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                Write(buffer, 0, count);
            }
            if (CloseStreams) stream.Close();
        }

        /// <summary>
        /// The remote end as host:port, empty without a socket.
        /// </summary>
        internal string GetRemoteEndPoint()
        {
            return description;
        }

        /// <summary>
        /// Starts (or restarts) the clock of a blocking operation.
        /// </summary>
        internal void StartClock()
        {
            deadline = DateTime.UtcNow.AddSeconds(Timeout);
        }

        /// <summary>
        /// Stops the clock at the end of a blocking operation.
        /// </summary>
        internal void StopClock()
        {
            deadline = DateTime.MaxValue;
        }

        /// <summary>
        /// True once Timeout seconds have passed since the clock was last started; a wait with
        /// the clock stopped starts it.
        /// </summary>
        protected internal bool Expired()
        {
            if (deadline == DateTime.MaxValue) StartClock();
            return DateTime.UtcNow > deadline;
        }

        /// <summary>
        /// Only the SFTP session turns these on, and its pipes have neither switch.
        /// </summary>
        void IConnectionControl.SetKeepAlive(bool value)
        {
        }

        void IConnectionControl.SetNoDelay(bool value)
        {
        }

        public abstract void NotifyStatus(int code, string text);
        public abstract void Disconnect();
        public abstract void SendBytes(byte[] data, bool flag);
        public abstract void NotifyError(int code, string text);
        public abstract void NotifyMessage(int code, string text);
    }
}

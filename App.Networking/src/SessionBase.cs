using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Threading;

namespace App.Networking
{
    /// <summary>
    /// The SSH client beneath an SFTP session: connection state, its channel, settings, logging
    /// and events, over SshTransport. The receive thread only queues what arrives; the thread of
    /// the action hands it on (ReceiveData, HandleChannelClosed, ReportError, Log) while it pumps
    /// inside lock(syncRoot): WaitForData(), ProcessIncoming() and ProcessPending().
    /// </summary>
    internal abstract class SessionBase : ISessionControl
    {
        private static readonly object ChannelEnd = new object();
        protected internal object syncRoot = new object();
        /// <summary>Set while channel data has to wait; the stand-in transport never re-keys.</summary>
        protected internal bool rekeying;
        private readonly SshTransport transport = new SshTransport();
        private readonly Queue<object> inbound = new Queue<object>();
        private SessionChannel channel;
        private bool connected;
        private bool logPackets;
        private int windowSize = 2097152;
        private int packetSize = 32768;

        protected SessionBase(object owner, object context) : base(owner, null, context)
        {
        }

        public virtual void AttachEventSink(object owner)
        {
            this.owner = owner;
        }

        public abstract void Connect();

        protected internal bool IsConnected()
        {
            return connected;
        }

        protected internal bool IsLoggingPackets()
        {
            return logPackets;
        }

        protected internal string GetCharset()
        {
            return charset;
        }

        /// <summary>
        /// A log line, reported as connection status "Log".
        /// </summary>
        protected internal void Log(string message)
        {
            RaiseConnectionStatus("Log", 0, message, "");
        }

        /// <summary>Window of the channels opened from now on.</summary>
        protected internal void SetWindowSize(int size)
        {
            windowSize = size;
        }

        /// <summary>Largest piece of data sent at once on a channel.</summary>
        protected internal void SetMaxPacketSize(int size)
        {
            packetSize = size;
        }

        /// <summary>Raw bytes written as hexadecimal text, and back.</summary>
        protected internal byte[] FromHex(string text)
        {
            return SoapHexBinary.Parse(text).Value;
        }

        protected internal string ToHex(byte[] data)
        {
            return new SoapHexBinary(data).ToString();
        }

        protected internal virtual void OpenSession()
        {
            connected = true;
            RaiseConnected(0, "Connected.");
        }

        protected internal SessionChannel OpenChannel(string channelType)
        {
            transport.OpenChannel(channelType);
            return channel = new SessionChannel(this, windowSize, packetSize);
        }

        /// <summary>
        /// A request on the channel; a refused one throws. The sftp subsystem starts the server,
        /// and receiving from it.
        /// </summary>
        protected internal void SendChannelRequest(SessionChannel target, string requestType, string data)
        {
            Stream[] pipes = transport.Request(requestType, data);
            Begin(pipes[0], pipes[1]);
        }

        protected internal virtual bool IsReadyForCommands()
        {
            return connected && channel != null;
        }

        /// <summary>
        /// Waits for something to arrive and hands it on; throws when the operation has waited
        /// Timeout seconds without anything arriving.
        /// </summary>
        protected internal void WaitForData()
        {
            lock (syncRoot)
            {
                if (Dispatch()) return;
                if (Expired()) throw new SftpException(1002, "Timeout: no reply from the server.");
                Monitor.Wait(syncRoot, 50);
                Dispatch();
            }
        }

        /// <summary>
        /// Hands on what has arrived, waiting up to timeout milliseconds when nothing has.
        /// </summary>
        protected internal void ProcessIncoming(int timeout)
        {
            lock (syncRoot)
            {
                if (!Dispatch() && timeout > 0)
                {
                    Monitor.Wait(syncRoot, timeout);
                    Dispatch();
                }
            }
        }

        internal override void ProcessPending()
        {
            ProcessIncoming(0);
        }

        private bool Dispatch()
        {
            bool any = false;
            while (true)
            {
                object item;
                lock (inbound)
                {
                    if (inbound.Count == 0) return any;
                    item = inbound.Dequeue();
                }
                any = true;
                StartClock();
                if (item is SftpPacket) ReceiveData(channel, (SftpPacket)item);
                else if (item is SftpException) ReportError(((SftpException)item).GetCode(), ((SftpException)item).GetMessage());
                else if (item is string) Log((string)item);
                else if (channel != null) HandleChannelClosed(channel);
            }
        }

        private void Enqueue(object item)
        {
            lock (inbound)
            {
                inbound.Enqueue(item);
            }
            if (Monitor.TryEnter(syncRoot))
            {
                try
                {
                    Monitor.PulseAll(syncRoot);
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Closes the channel, which ends the server.
        /// </summary>
        internal virtual void DisconnectSession()
        {
            Close();
            transport.Close();
        }

        /// <summary>
        /// Tears the connection down and reports Disconnected (unless quiet), with error 32000 when
        /// failed is set.
        /// </summary>
        protected internal void CloseConnection(bool failed, bool quiet)
        {
            lock (syncRoot)
            {
                if (!connected) return;
                connected = false;
                channel = null;
                Close();
                transport.Close();
                lock (inbound)
                {
                    inbound.Clear();
                }
                Monitor.PulseAll(syncRoot);
            }
            if (!quiet) RaiseDisconnected(failed ? 32000 : 0, failed ? "Connection closed unexpectedly." : "Disconnected.");
        }

        protected internal virtual void HandleChannelClosed(SessionChannel closed)
        {
            if (closed == channel) channel = null;
        }

        protected internal abstract void ReceiveData(SessionChannel source, SftpPacket data);

        /// <summary>
        /// Settings of the connection: Timeout (seconds), LogPackets, and those of the transport.
        /// </summary>
        protected internal virtual string ReadSessionSetting(SettingsReader setting)
        {
            if (setting.IsNamed("Timeout"))
            {
                if (setting.IsQuery()) return "" + Timeout;
                Timeout = setting.GetInt();
            }
            else if (setting.IsNamed("LogPackets"))
            {
                if (setting.IsQuery()) return "" + logPackets;
                logPackets = setting.GetBool();
            }
            else
            {
                return transport.ReadSetting(setting);
            }
            return "";
        }

        public virtual void RaiseConnected(int statusCode, string description)
        {
        }

        public virtual void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
        {
        }

        public virtual void RaiseDisconnected(int statusCode, string description)
        {
        }

        public virtual void ReportError(int errorCode, string description)
        {
        }

        public override void NotifyStatus(int code, string text)
        {
            RaiseConnectionStatus("Channel open", code, text, "");
        }

        /// <summary>Data received on the channel, queued as a message whose read position is at
        /// the length of the data.</summary>
        public override void SendBytes(byte[] data, bool flag)
        {
            SftpPacket message = new SftpPacket();
            message.WriteBytes(data);
            Enqueue(message);
        }

        public override void NotifyError(int code, string text)
        {
            Enqueue(new SftpException(code, text));
        }

        public override void NotifyMessage(int code, string text)
        {
            Enqueue(text);
        }

        public override void Disconnect()
        {
            Enqueue(ChannelEnd);
        }
    }

    /// <summary>
    /// The session's channel: what is written to it goes out in pieces of at most the largest
    /// packet.
    /// </summary>
    internal class SessionChannel
    {
        private readonly SessionBase session;
        private readonly long window;
        private readonly int maxPacket;

        internal SessionChannel(SessionBase session, long window, int maxPacket)
        {
            this.session = session;
            this.window = window;
            this.maxPacket = maxPacket;
        }

        internal void Write(byte[] data, int offset, int count)
        {
            for (int sent = 0; sent < count; sent += maxPacket)
            {
                session.Write(data, offset + sent, System.Math.Min(maxPacket, count - sent));
            }
        }

        /// <summary>
        /// The window the channel may send into; the pipes of the stand-in transport take what is
        /// written, so it stays the window the channel was opened with.
        /// </summary>
        internal long GetWindow()
        {
            return window;
        }
    }
}

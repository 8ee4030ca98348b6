// Stand-in for the terminal device: its MQTT 3.1.1 client side, over the broker's packet code.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ObdaLor.Protocol.Messages;
using ObdaLor.Protocol.Net;

namespace TerminalStandIn
{
    public class MqttLink : IDisposable
    {
        private const int AckWait = 5000;
        private readonly TcpClient tcpClient;
        private readonly Stream stream;
        private readonly object writeLock = new object();
        private readonly ConcurrentDictionary<int, ManualResetEventSlim> acks = new ConcurrentDictionary<int, ManualResetEventSlim>();
        private int nextId;
        private Timer pingTimer;

        public event Action<TiaraMsgPublish> Received;
        public event Action Closed;

        public MqttLink(string host, int port)
        {
            tcpClient = new TcpClient(host, port);
            stream = tcpClient.GetStream();
        }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Sends CONNECT and returns the CONNACK return code; 0 means accepted.
        /// </summary>
        public byte Connect(string clientId, string userName = null, string password = null, int keepAlive = 60)
        {
            Send(MqttPacket.ConnectRequest(clientId, userName, password, keepAlive));
            stream.ReadTimeout = AckWait;
            var connAck = MqttPacket.Read(stream);
            stream.ReadTimeout = Timeout.Infinite;
            if (connAck == null || connAck.Type != MqttPacket.ConnAck)
            {
                throw new IOException("No CONNACK");
            }
            if (connAck.Body[1] == 0)
            {
                IsOpen = true;
                new Thread(ReadLoop) { IsBackground = true }.Start();
                pingTimer = new Timer(_ => Ping(), null, keepAlive * 500, keepAlive * 500);
            }
            return connAck.Body[1];
        }

        /// <summary>
        /// Subscribes and waits for the SUBACK.
        /// </summary>
        public bool Subscribe(params string[] topicFilters)
        {
            var id = NextId();
            Send(MqttPacket.SubscribeRequest(id, topicFilters));
            return WaitAck(id);
        }

        /// <summary>
        /// Publishes and returns the packet id, which WaitAck waits on for QoS 1.
        /// </summary>
        public int Publish(string topic, byte[] message, byte qos = 0)
        {
            var id = qos > 0 ? NextId() : 0;
            Send(new TiaraMsgPublish(topic, message, qos, id).ToPacket());
            return id;
        }

        public bool WaitAck(int packetId)
        {
            return acks.GetOrAdd(packetId, _ => new ManualResetEventSlim()).Wait(AckWait);
        }

        public void Dispose()
        {
            if (IsOpen)
            {
                try
                {
                    Send(new MqttPacket(MqttPacket.Disconnect, 0, null));
                }
                catch (Exception)
                {
                    // The connection is closed below either way.
                }
            }
            pingTimer?.Dispose();
            tcpClient.Close();
        }

        private int NextId()
        {
            return Interlocked.Increment(ref nextId) % 65535 + 1;
        }

        private void Ping()
        {
            try
            {
                Send(new MqttPacket(MqttPacket.PingReq, 0, null));
            }
            catch (Exception)
            {
                pingTimer?.Dispose();
            }
        }

        private void Send(MqttPacket packet)
        {
            var bytes = packet.ToBytes();
            lock (writeLock)
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private void ReadLoop()
        {
            try
            {
                MqttPacket packet;
                while ((packet = MqttPacket.Read(stream)) != null)
                {
                    var offset = 0;
                    switch (packet.Type)
                    {
                        case MqttPacket.Publish:
                            Received?.Invoke(TiaraMsgPublish.Parse(packet));
                            break;
                        case MqttPacket.PubAck:
                        case MqttPacket.SubAck:
                        case MqttPacket.UnsubAck:
                            acks.GetOrAdd(MqttPacket.ReadUInt16(packet.Body, ref offset), _ => new ManualResetEventSlim()).Set();
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // A closed or broken connection ends the loop.
            }
            IsOpen = false;
            pingTimer?.Dispose();
            Closed?.Invoke();
        }
    }
}

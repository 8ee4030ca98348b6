/*
 * Runs one MQTT session per terminal connection. The communication layer reports each new
 * connection, Run waits for its CONNECT, Accept checks it and registers the client under its id,
 * and Handle then answers each later packet until the stream ends, a DISCONNECT arrives or a
 * packet fails. The clients dictionary, guarded by its own lock, is shared by these sessions, by
 * Deliver and by the public methods. Deliver forwards both terminal publishes and PublishRequest
 * messages to every connected client with a matching subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ObdaLor.Protocol.Communication;
using ObdaLor.Protocol.Managers;
using ObdaLor.Protocol.Messages;
using ObdaLor.Protocol.Net;
using ObdaLor.Protocol.Utility;

namespace ObdaLor.Protocol
{
    /// <summary>
    /// MQTT 3.1.1 broker for the terminals. Each terminal connects with its terminal name as client
    /// id; the server publishes to the terminals through PublishRequest and hears what they publish
    /// through TiaraMsgReceived, at QoS 0 or 1. Outgoing messages are delivered at QoS 0 and are not
    /// retained.
    /// </summary>
    public class TiaraBroker
    {
        /// <summary>
        /// How long a new connection may take to send its CONNECT.
        /// </summary>
        private const int ConnectWait = 30000;

        private readonly ITiaraCommunicationLayer commLayer;
        private readonly TiaraSettings settings;
        private readonly TiaraUacManager uacManager;
        /// <summary>
        /// Keyed by client id. Entries stay after their connection closes and leave only through
        /// CloseClientByForce or when a newer connection with the same id replaces them.
        /// </summary>
        private readonly Dictionary<string, TiaraClient> clients = new Dictionary<string, TiaraClient>();

        public event Action<TiaraClient, TiaraMsgPublish> TiaraMsgReceived;
        public event Action<TiaraClient> TiaraConnected;
        public event Action<TiaraClient> TiaraDisconnected;

        public TiaraBroker(ITiaraCommunicationLayer commLayer, TiaraSettings settings, TiaraUacManager uacManager)
        {
            this.commLayer = commLayer;
            this.settings = settings;
            this.uacManager = uacManager;
            // Run holds the connection for its whole lifetime, from CONNECT to close.
            commLayer.ClientConnected += client => Run(client);
        }

        public void Start()
        {
            commLayer.Start(settings.ListenAddress);
        }

        public void Stop()
        {
            // The listener stops first, so no new connection is added while the known ones are
            // closed.
            commLayer.Stop();
            foreach (var client in GetClients())
            {
                client.Close();
            }
        }

        /// <summary>
        /// Every client the broker knows, the disconnected ones too, until it is closed by force.
        /// </summary>
        public IEnumerable<TiaraClient> GetClients()
        {
            lock (clients)
            {
                // A snapshot copy, so callers and Deliver can iterate and close clients without
                // holding the lock.
                return clients.Values.ToList();
            }
        }

        public void CloseClientByForce(string clientId)
        {
            TiaraClient client;
            lock (clients)
            {
                if (!clients.TryGetValue(clientId, out client))
                {
                    return;
                }
                // Removing the entry before closing makes IsReplaced false for this connection, so
                // its Run still raises TiaraDisconnected. An unknown id does nothing.
                clients.Remove(clientId);
            }
            client.Close();
        }

        public void PublishRequest(string topic, byte[] message, byte qosLevel, bool retain)
        {
            // The packet is built once at QoS 0, and the same bytes go to every matching client.
            Deliver(new TiaraMsgPublish(topic, message).ToPacket(), topic);
        }

        internal static bool TopicMatches(string filter, string topic)
        {
            // Compares level by level: "#" matches the rest, even nothing, and "+" matches exactly
            // one level. Filter "a/+/c" matches "a/b/c", and "a/#" matches both "a" and "a/b/c".
            // Filter "a/b" fails on "a/b/c" because the level counts differ.
            var filterLevels = filter.Split('/');
            var topicLevels = topic.Split('/');
            for (var i = 0; i < filterLevels.Length; i++)
            {
                if (filterLevels[i] == "#")
                {
                    return true;
                }
                if (i >= topicLevels.Length || (filterLevels[i] != "+" && filterLevels[i] != topicLevels[i]))
                {
                    return false;
                }
            }
            return filterLevels.Length == topicLevels.Length;
        }

        private void Deliver(MqttPacket packet, string topic)
        {
            // A client whose send fails is logged and closed, and the loop goes on with the
            // others.
            foreach (var client in GetClients().Where(c => c.IsConnected && c.Subscriptions.Keys.Any(f => TopicMatches(f, topic))))
            {
                try
                {
                    client.Send(packet);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(TraceLevel.Error, "Unable to deliver to {0}, Exception: {1}", client.ClientId, ex.Message);
                    client.Close();
                }
            }
        }

        private void Run(TiaraClient client)
        {
            var accepted = false;
            try
            {
                // A connection that stays silent before its CONNECT times out after ConnectWait
                // milliseconds; Accept then swaps this for the keep-alive timeout.
                client.Stream.ReadTimeout = ConnectWait;
                var connect = MqttPacket.Read(client.Stream);
                // A refused CONNECT, a different first packet or an end of stream leaves accepted
                // false, so the finally only closes the connection.
                if (connect == null || connect.Type != MqttPacket.Connect || !Accept(client, connect))
                {
                    return;
                }
                accepted = true;
                TiaraConnected?.Invoke(client);
                MqttPacket packet;
                while ((packet = MqttPacket.Read(client.Stream)) != null && packet.Type != MqttPacket.Disconnect)
                {
                    Handle(client, packet);
                }
            }
            catch (Exception ex)
            {
                // Read timeouts, malformed packets and unexpected packet types all end here and
                // close the connection.
                Trace.WriteLine(TraceLevel.Info, "Connection of {0} ended: {1}", client.ClientId, ex.Message);
            }
            finally
            {
                client.Close();
                // Only an accepted connection that is still the one registered for its id reports
                // a disconnect.
                if (accepted && !IsReplaced(client))
                {
                    TiaraDisconnected?.Invoke(client);
                }
            }
        }

        /// <summary>
        /// A connection that another one replaced under its id reports no disconnect.
        /// </summary>
        private bool IsReplaced(TiaraClient client)
        {
            lock (clients)
            {
                // A missing entry, as after CloseClientByForce, counts as not replaced.
                return clients.TryGetValue(client.ClientId, out var current) && current != client;
            }
        }

        private bool Accept(TiaraClient client, MqttPacket connect)
        {
            var body = connect.Body;
            var offset = 0;
            var protocolName = MqttPacket.ReadString(body, ref offset);
            // The fields are read in CONNECT header order: protocol name, level, connect flags,
            // keep-alive, then the client id.
            var level = body[offset++];
            var flags = body[offset++];
            var keepAlive = MqttPacket.ReadUInt16(body, ref offset);
            var clientId = MqttPacket.ReadString(body, ref offset);
            if ((flags & 0x04) != 0)
            {
                // The will topic and message are read past; the broker sends no will.
                MqttPacket.ReadBytes(body, ref offset);
                MqttPacket.ReadBytes(body, ref offset);
            }
            var userName = (flags & 0x80) != 0 ? MqttPacket.ReadString(body, ref offset) : null;
            var password = (flags & 0x40) != 0 ? Encoding.UTF8.GetString(MqttPacket.ReadBytes(body, ref offset)) : null;
            byte returnCode = 0;
            // Return codes in check order: 1 for a protocol other than MQTT level 4 or MQIsdp
            // level 3, 2 for an empty client id, 4 for rejected credentials. A refused client gets
            // its CONNACK and is not registered.
            if (!(protocolName == "MQTT" && level == 4) && !(protocolName == "MQIsdp" && level == 3))
            {
                returnCode = 1;
            }
            else if (string.IsNullOrEmpty(clientId))
            {
                returnCode = 2;
            }
            else if (!uacManager.UserAuthentication(userName, password))
            {
                returnCode = 4;
            }
            if (returnCode != 0)
            {
                client.Send(MqttPacket.ConnectAck(returnCode));
                return false;
            }
            // The id is set and the client registered before the CONNACK goes out; the lock covers
            // only the dictionary swap.
            client.ClientId = clientId;
            TiaraClient previous;
            lock (clients)
            {
                clients.TryGetValue(clientId, out previous);
                clients[clientId] = client;
            }
            // A second connect with the same id replaces the first connection.
            if (previous != null && previous != client)
            {
                // Closing it ends its Run, which finds a different client under the id and so
                // raises no TiaraDisconnected.
                previous.Close();
            }
            client.IsConnected = true;
            client.Send(MqttPacket.ConnectAck(0));
            // The terminal is dropped when nothing arrives within one and a half keep-alive periods.
            client.Stream.ReadTimeout = keepAlive > 0 ? keepAlive * 1500 : Timeout.Infinite;
            return true;
        }

        private void Handle(TiaraClient client, MqttPacket packet)
        {
            var offset = 0;
            switch (packet.Type)
            {
                case MqttPacket.Publish:
                    var publish = TiaraMsgPublish.Parse(packet);
                    // The PUBACK goes out before TiaraMsgReceived runs.
                    if (publish.QosLevel == 1)
                    {
                        client.Send(MqttPacket.Ack(MqttPacket.PubAck, publish.MessageId));
                    }
                    TiaraMsgReceived?.Invoke(client, publish);
                    // Forwarded at QoS 0 to every matching connected client, including the sender
                    // when it is subscribed.
                    Deliver(new TiaraMsgPublish(publish.Topic, publish.Message).ToPacket(), publish.Topic);
                    break;
                case MqttPacket.Subscribe:
                    {
                        var packetId = MqttPacket.ReadUInt16(packet.Body, ref offset);
                        var granted = new List<byte>();
                        while (offset < packet.Body.Length)
                        {
                            client.Subscriptions[MqttPacket.ReadString(packet.Body, ref offset)] = 0;
                            // Skips the requested QoS byte that follows each filter.
                            offset++;
                            // Delivery is at QoS 0, so that is what every filter is granted.
                            granted.Add(0);
                        }
                        client.Send(MqttPacket.SubscribeAck(packetId, granted));
                        break;
                    }
                case MqttPacket.Unsubscribe:
                    {
                        var packetId = MqttPacket.ReadUInt16(packet.Body, ref offset);
                        while (offset < packet.Body.Length)
                        {
                            // Unsubscribe entries are bare filters; an unknown filter is ignored.
                            client.Subscriptions.TryRemove(MqttPacket.ReadString(packet.Body, ref offset), out _);
                        }
                        client.Send(MqttPacket.Ack(MqttPacket.UnsubAck, packetId));
                        break;
                    }
                case MqttPacket.PingReq:
                    client.Send(new MqttPacket(MqttPacket.PingResp, 0, null));
                    break;
                default:
                    // Any other type, including a second CONNECT, ends the session through Run's
                    // catch.
                    throw new IOException("Unexpected packet type " + packet.Type);
            }
        }
    }
}

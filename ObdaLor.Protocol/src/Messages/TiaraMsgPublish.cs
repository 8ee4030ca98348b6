/*
 * Converts one MQTT PUBLISH between its wire form and its fields. Parse reads the topic, an
 * optional packet id and the payload from a received packet's body and flags, and ToPacket writes
 * them back in the same order. The broker parses what terminals publish and builds new QoS 0
 * publishes to forward.
 */
using System;
using System.IO;
using ObdaLor.Protocol.Net;

namespace ObdaLor.Protocol.Messages
{
    /// <summary>
    /// An MQTT PUBLISH: topic, payload, QoS, the duplicate flag and, from QoS 1, its packet
    /// id.
    /// </summary>
    public class TiaraMsgPublish
    {
        public TiaraMsgPublish(string topic, byte[] message, byte qosLevel = 0, int messageId = 0)
        {
            Topic = topic;
            Message = message;
            QosLevel = qosLevel;
            MessageId = messageId;
        }

        public string Topic { get; }
        public byte[] Message { get; }
        public byte QosLevel { get; }
        public int MessageId { get; }
        public bool DupFlag { get; private set; }

        public static TiaraMsgPublish Parse(MqttPacket packet)
        {
            var offset = 0;
            var topic = MqttPacket.ReadString(packet.Body, ref offset);
            // Flag bits 1 and 2 hold the QoS and bit 3 the duplicate flag; flags 0x0A, for
            // example, give QoS 1 with DupFlag set.
            var qos = (byte)((packet.Flags >> 1) & 0x03);
            var messageId = qos > 0 ? MqttPacket.ReadUInt16(packet.Body, ref offset) : 0;
            // Everything after the topic and packet id is payload, so an empty remainder gives an
            // empty array.
            var message = new byte[packet.Body.Length - offset];
            Buffer.BlockCopy(packet.Body, offset, message, 0, message.Length);
            return new TiaraMsgPublish(topic, message, qos, messageId)
            {
                DupFlag = (packet.Flags & 0x08) != 0
            };
        }

        public MqttPacket ToPacket()
        {
            var body = new MemoryStream();
            MqttPacket.WriteString(body, Topic);
            if (QosLevel > 0)
            {
                MqttPacket.WriteUInt16(body, MessageId);
            }
            body.Write(Message, 0, Message.Length);
            // Only the QoS goes into the flags; the retain and duplicate bits stay clear.
            return new MqttPacket(MqttPacket.Publish, (byte)(QosLevel << 1), body.ToArray());
        }
    }
}

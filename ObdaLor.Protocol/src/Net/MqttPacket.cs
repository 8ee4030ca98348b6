/*
 * Frames MQTT control packets. Read splits the fixed header's first byte into type and flags,
 * decodes the variable-length remaining length and reads exactly that many body bytes, and ToBytes
 * does the reverse. The static helpers read and write the two-byte big-endian integers and
 * length-prefixed UTF-8 strings that bodies are built from, moving a shared offset forward. The
 * factory methods build the acknowledgements and requests that the broker and its callers send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ObdaLor.Protocol.Net
{
    /// <summary>
    /// One MQTT 3.1.1 control packet: its type, the four flag bits and the bytes after the fixed
    /// header, with the reading and writing of packets over a stream.
    /// </summary>
    public class MqttPacket
    {
        public const byte Connect = 1;
        public const byte ConnAck = 2;
        public const byte Publish = 3;
        public const byte PubAck = 4;
        public const byte Subscribe = 8;
        public const byte SubAck = 9;
        public const byte Unsubscribe = 10;
        public const byte UnsubAck = 11;
        public const byte PingReq = 12;
        public const byte PingResp = 13;
        public const byte Disconnect = 14;

        public MqttPacket(byte type, byte flags, byte[] body)
        {
            Type = type;
            Flags = flags;
            // A null body becomes an empty one, so ToBytes and the readers never see null;
            // PINGRESP is built this way.
            Body = body ?? new byte[0];
        }

        public byte Type { get; }
        public byte Flags { get; }
        public byte[] Body { get; }

        /// <summary>
        /// Reads one packet, or returns null when the stream ends before it starts.
        /// </summary>
        public static MqttPacket Read(Stream stream)
        {
            var first = stream.ReadByte();
            // Only an end of stream before the first byte counts as a clean close; an end anywhere
            // later throws.
            if (first < 0)
            {
                return null;
            }
            int length = 0, shift = 0, digit;
            do
            {
                digit = stream.ReadByte();
                // Each length byte carries seven bits, low group first, and bit 7 means another
                // byte follows. A fifth byte finds shift at 28 and is rejected. Bytes 0xC1 0x02
                // give 65 + (2 << 7) = 321.
                if (digit < 0 || shift > 21)
                {
                    throw new IOException("Malformed remaining length");
                }
                length |= (digit & 0x7F) << shift;
                shift += 7;
            } while ((digit & 0x80) != 0);
            var body = new byte[length];
            // Stream.Read may return fewer bytes than asked for, so the loop goes on until the
            // body is full.
            for (var read = 0; read < length;)
            {
                var count = stream.Read(body, read, length - read);
                if (count <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += count;
            }
            return new MqttPacket((byte)(first >> 4), (byte)(first & 0x0F), body);
        }

        public byte[] ToBytes()
        {
            var header = new List<byte> { (byte)((Type << 4) | Flags) };
            var length = Body.Length;
            do
            {
                // Encodes the length in the same seven-bit groups that Read decodes: 321 becomes
                // 0xC1 (65 with the continuation bit), then 0x02.
                var digit = (byte)(length % 128);
                length /= 128;
                header.Add(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            var bytes = new byte[header.Count + Body.Length];
            header.CopyTo(bytes);
            Buffer.BlockCopy(Body, 0, bytes, header.Count, Body.Length);
            return bytes;
        }

        public static int ReadUInt16(byte[] body, ref int offset)
        {
            // Big-endian, so bytes 0x01 0x02 give 258. The offset moves past both bytes so that
            // reads can be chained over one body.
            var value = (body[offset] << 8) | body[offset + 1];
            offset += 2;
            return value;
        }

        public static byte[] ReadBytes(byte[] body, ref int offset)
        {
            // The two-byte prefix gives how many bytes follow; the offset ends just after them.
            var length = ReadUInt16(body, ref offset);
            var bytes = new byte[length];
            Buffer.BlockCopy(body, offset, bytes, 0, length);
            offset += length;
            return bytes;
        }

        public static string ReadString(byte[] body, ref int offset)
        {
            return Encoding.UTF8.GetString(ReadBytes(body, ref offset));
        }

        public static void WriteUInt16(Stream body, int value)
        {
            body.WriteByte((byte)(value >> 8));
            body.WriteByte((byte)value);
        }

        public static void WriteString(Stream body, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            WriteUInt16(body, bytes.Length);
            body.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// PUBACK and UNSUBACK: a packet id and nothing else.
        /// </summary>
        public static MqttPacket Ack(byte type, int packetId)
        {
            var body = new MemoryStream();
            WriteUInt16(body, packetId);
            return new MqttPacket(type, 0, body.ToArray());
        }

        public static MqttPacket ConnectAck(byte returnCode)
        {
            // The first body byte holds the acknowledge flags, here zero, so no session is
            // reported present.
            return new MqttPacket(ConnAck, 0, new byte[] { 0, returnCode });
        }

        public static MqttPacket SubscribeAck(int packetId, IList<byte> grantedQos)
        {
            var body = new MemoryStream();
            WriteUInt16(body, packetId);
            foreach (var qos in grantedQos)
            {
                // One granted QoS byte per filter, in the order the filters arrived.
                body.WriteByte(qos);
            }
            return new MqttPacket(SubAck, 0, body.ToArray());
        }

        /// <summary>
        /// A clean-session CONNECT at protocol level 4, with a user name and password when given.
        /// </summary>
        public static MqttPacket ConnectRequest(string clientId, string userName, string password, int keepAlive)
        {
            var body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);
            // Bit 1 asks for a clean session, bit 7 announces a user name and bit 6 a password;
            // with both given the byte is 0xC2.
            body.WriteByte((byte)(0x02 | (userName != null ? 0x80 : 0) | (password != null ? 0x40 : 0)));
            WriteUInt16(body, keepAlive);
            WriteString(body, clientId);
            if (userName != null)
            {
                WriteString(body, userName);
            }
            if (password != null)
            {
                WriteString(body, password);
            }
            return new MqttPacket(Connect, 0, body.ToArray());
        }

        public static MqttPacket SubscribeRequest(int packetId, params string[] topicFilters)
        {
            var body = new MemoryStream();
            WriteUInt16(body, packetId);
            foreach (var filter in topicFilters)
            {
                WriteString(body, filter);
                // Each filter is followed by its requested QoS, here 0.
                body.WriteByte(0);
            }
            // MQTT requires the flag bits 0010 on SUBSCRIBE.
            return new MqttPacket(Subscribe, 2, body.ToArray());
        }
    }
}

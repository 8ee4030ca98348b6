/*
 * Builds and reads SSH wire data in one growable byte array. Writers append at length while
 * readers consume from a separate position, so a packet can be filled and then read back from the
 * start. SetInt writes integers most significant byte first. Strings and byte blocks carry a
 * uint32 length prefix, and the array doubles when a write would overrun it.
 */
using System;
using System.Text;

namespace App.Networking
{
    /// <summary>
    /// SSH wire data (bytes, big-endian uint32 and uint64, length-prefixed strings) with a read
    /// position. Writers append; a packet built over existing bytes keeps its own copy.
    /// </summary>
    internal class SftpPacket
    {
        /// <summary>
        /// Bytes past length are spare capacity, so GetBuffer can return more than the valid data.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// The count of valid bytes, which is also where the next write goes.
        /// </summary>
        private int length;
        /// <summary>
        /// Where the next read starts; writes never move it.
        /// </summary>
        private int position;

        public SftpPacket()
        {
            // Starts with 256 bytes of room, which Grow enlarges as needed.
            data = new byte[256];
        }

        public SftpPacket(byte[] data) : this(data, 0, data.Length)
        {
        }

        public SftpPacket(byte[] data, int offset, int count)
        {
            // The slice is copied, so later changes to the caller's array do not reach this
            // packet; reading starts at 0.
            this.data = new byte[count];
            Array.Copy(data, offset, this.data, 0, count);
            length = count;
        }

        internal int ReadByte()
        {
            return data[position++];
        }

        internal int ReadInt()
        {
            int value = CertificateHelper.ReadBigEndianInt(data, position);
            position += 4;
            return value;
        }

        internal long ReadLong()
        {
            // The low word is cast to uint so its sign bit is not extended: words 0x00000001 and
            // 0xFFFFFFFF combine to 0x1FFFFFFFF.
            long high = (uint)ReadInt();
            return high << 32 | (uint)ReadInt();
        }

        internal string ReadString()
        {
            return ReadString("UTF-8");
        }

        internal string ReadString(string charset)
        {
            return Encoding.GetEncoding(charset).GetString(ReadBytes());
        }

        internal byte[] ReadBytes()
        {
            // The uint32 prefix gives the count, and the position ends past both the prefix and
            // the bytes.
            byte[] value = new byte[ReadInt()];
            ReadBytes(value, 0, value.Length);
            return value;
        }

        internal void ReadBytes(byte[] target, int offset, int count)
        {
            Array.Copy(data, position, target, offset, count);
            position += count;
        }

        internal int GetPosition()
        {
            return position;
        }

        internal void SetPosition(int value)
        {
            position = value;
        }

        internal byte ByteAt(int offset)
        {
            return data[offset];
        }

        internal byte[] ToArray()
        {
            byte[] copy = new byte[length];
            Array.Copy(data, copy, length);
            return copy;
        }

        internal byte[] GetBuffer()
        {
            return data;
        }

        internal int GetLength()
        {
            return length;
        }

        internal void WriteInt(int value)
        {
            Grow(4);
            // Writes at the old end and only then advances it, since SetInt itself never changes
            // length.
            SetInt(length, value);
            length += 4;
        }

        internal void WriteByte(byte value)
        {
            Grow(1);
            data[length++] = value;
        }

        internal void WriteByte(int value)
        {
            WriteByte((byte)value);
        }

        internal void WriteLong(long value)
        {
            // Writes the high word first, the order ReadLong reads back.
            WriteInt((int)(value >> 32));
            WriteInt((int)value);
        }

        internal void WriteString(string value, string charset)
        {
            WriteBytes(Encoding.GetEncoding(charset).GetBytes(value));
        }

        internal void WriteBytes(byte[] value)
        {
            WriteBytes(value, 0, value.Length);
        }

        internal void WriteBytes(byte[] value, int offset, int count)
        {
            // The length prefix goes in before the bytes, which is the form ReadBytes() expects.
            WriteInt(count);
            Grow(count);
            Array.Copy(value, offset, data, length, count);
            length += count;
        }

        /// <summary>
        /// Overwrites the uint32 at offset without moving the end.
        /// </summary>
        internal void SetInt(int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Unlike WriteBytes, this adds no length prefix.
        /// </summary>
        internal void WriteRaw(byte[] value)
        {
            Grow(value.Length);
            Array.Copy(value, 0, data, length, value.Length);
            length += value.Length;
        }

        private void Grow(int count)
        {
            if (length + count > data.Length)
            {
                // Doubles the capacity, or grows to exactly what is needed when doubling is not
                // enough: 256 bytes holding 250, plus 1000 more, become 1250.
                Array.Resize(ref data, Math.Max(data.Length * 2, length + count));
            }
        }
    }

    internal static class PacketReader
    {
        /// <summary>
        /// The type byte of a received packet, leaving the read position alone.
        /// </summary>
        internal static int TypeOf(SftpPacket packet)
        {
            // Byte 0 of the buffer, whatever the current read position.
            return packet.ByteAt(0);
        }
    }
}

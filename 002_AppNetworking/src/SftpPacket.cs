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
        private byte[] data;
        private int length;
        private int position;

        public SftpPacket()
        {
            data = new byte[256];
        }

        public SftpPacket(byte[] data) : this(data, 0, data.Length)
        {
        }

        public SftpPacket(byte[] data, int offset, int count)
        {
            this.data = new byte[count];
            Array.Copy(data, offset, this.data, 0, count);
            length = count;
        }

        internal int h()
        {
            return data[position++];
        }

        internal int A()
        {
            int value = CertificateHelper.z(data, position);
            position += 4;
            return value;
        }

        internal long F()
        {
            long high = (uint)A();
            return high << 32 | (uint)A();
        }

        internal string l()
        {
            return uu("UTF-8");
        }

        internal string uu(string charset)
        {
            return Encoding.GetEncoding(charset).GetString(v());
        }

        internal byte[] v()
        {
            byte[] value = new byte[A()];
            B(value, 0, value.Length);
            return value;
        }

        internal void B(byte[] target, int offset, int count)
        {
            Array.Copy(data, position, target, offset, count);
            position += count;
        }

        internal int r()
        {
            return position;
        }

        internal void Z(int value)
        {
            position = value;
        }

        internal byte u(int offset)
        {
            return data[offset];
        }

        internal byte[] u()
        {
            byte[] copy = new byte[length];
            Array.Copy(data, copy, length);
            return copy;
        }

        internal byte[] P()
        {
            return data;
        }

        internal int s()
        {
            return length;
        }

        internal void W(int value)
        {
            Grow(4);
            L(length, value);
            length += 4;
        }

        internal void X(byte value)
        {
            Grow(1);
            data[length++] = value;
        }

        internal void T(int value)
        {
            X((byte)value);
        }

        internal void C(long value)
        {
            W((int)(value >> 32));
            W((int)value);
        }

        internal void x(string value, string charset)
        {
            K(Encoding.GetEncoding(charset).GetBytes(value));
        }

        internal void K(byte[] value)
        {
            L(value, 0, value.Length);
        }

        internal void L(byte[] value, int offset, int count)
        {
            W(count);
            Grow(count);
            Array.Copy(value, offset, data, length, count);
            length += count;
        }

        /// <summary>
        /// Overwrites the uint32 at offset without moving the end.
        /// </summary>
        internal void L(int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        internal void n(byte[] value)
        {
            Grow(value.Length);
            Array.Copy(value, 0, data, length, value.Length);
            length += value.Length;
        }

        private void Grow(int count)
        {
            if (length + count > data.Length)
            {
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
            return packet.u(0);
        }
    }
}

/*
 * Frames one chunk of a larger payload as a byte packet with a ten-byte header holding total
 * length, part number, an end-of-message flag and an update type. ChunkedDataAck pairs a boolean
 * result with a part number.
 */
using System;

namespace ObdaLor.Api.Models
{
    public class ChunkedDataAck
    {
        public ChunkedDataAck()
        {
        }

        public ChunkedDataAck(bool result, int part)
        {
            Result = result;
            Part = part;
        }

        public bool Result { get; set; }
        public int Part { get; set; }
    }

    public class ChunkedDataModel
    {
        private const int HeaderSize = 10;
        private const byte Header = 0x0A;
        private readonly byte[] data;
        private readonly int part;
        private readonly bool eom;
        private readonly int updateType;

        public ChunkedDataModel(byte[] data, int part, bool eom, int updateType)
        {
            this.data = data;
            this.part = part;
            this.eom = eom;
            this.updateType = updateType;
        }

        public byte[] Serialize()
        {
            // Null or empty data yields null rather than a header-only packet.
            if (data == null || data.Length == 0)
                return null;

            var packet = new byte[data.Length + HeaderSize];
            // The payload is copied in after the header, starting at offset 10.
            Buffer.BlockCopy(data, 0, packet, HeaderSize, data.Length);

            packet[0] = HeaderSize;
            var size = data.Length + HeaderSize;
            // The total length, header included, is written big-endian in bytes 1 to 4, so 5 data
            // bytes give 15, stored as 0,0,0,15. The part number is cut to 16 bits, so 300 becomes
            // 1,44. UpdateType keeps only its low byte, and byte 9 stays zero.
            packet[1] = (byte)((size >> 24) & 0xFF);
            packet[2] = (byte)((size >> 16) & 0xFF);
            packet[3] = (byte)((size >> 8) & 0xFF);
            packet[4] = (byte)(size & 0xFF);
            packet[5] = (byte)((part >> 8) & 0xFF);
            packet[6] = (byte)(part & 0xFF);
            packet[7] = (byte)(eom ? 0x01 : 0x00);
            packet[8] = (byte)updateType;

            return packet;
        }
    }
}

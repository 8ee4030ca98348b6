/*
 * Parses and writes SFTP attribute blocks whose field layout depends on the protocol version. The
 * reading constructor consumes every field its flags announce, in protocol order, so the next
 * field in the packet starts where it stops. It keeps size, ids or owner names, permissions and
 * times, and reads the other fields without keeping them. Write emits a masked subset of the flags
 * in the same order. IsDir, Size and ModifyTime are readable directly; the other fields only feed
 * Write.
 */
namespace App.Networking
{
    /// <summary>
    /// An SFTP attribute block. The flags are the protocol's own for the version in use: size 1,
    /// uid/gid 2 (version 3), permissions 4, times 8 (version 3: access and modify; later: access),
    /// create 16, modify 32, owner/group 128 (version 4 on), extended pairs 0x80000000.
    /// </summary>
    internal class RemoteFileAttributes
    {
        internal bool IsDir;
        internal long Size;
        internal long ModifyTime;
        private int flags;
        private int permissions;
        /// <summary>
        /// The type value written by an instance built without reading a block.
        /// </summary>
        private int type = 5;
        private int uid;
        private int gid;
        private string owner = "";
        private string group = "";
        private long accessTime;
        private long createTime;

        public RemoteFileAttributes()
        {
        }

        /// <summary>
        /// Reads a block at the packet's position and leaves the position just past it.
        /// </summary>
        public RemoteFileAttributes(SftpPacket packet, int version)
        {
            flags = packet.ReadInt();
            // The type byte exists only from version 4 on; for version 3 the folder test uses the
            // permission bits instead.
            if (version >= 4) type = packet.ReadByte();
            if ((flags & 1) != 0) Size = packet.ReadLong();
            // With version 6 and flag 0x400, a second 64-bit number follows the size; it is read
            // and dropped.
            if (version >= 6 && (flags & 0x400) != 0) packet.ReadLong();
            if (version <= 3 && (flags & 2) != 0)
            {
                uid = packet.ReadInt();
                gid = packet.ReadInt();
            }
            if (version >= 4 && (flags & 0x80) != 0)
            {
                owner = packet.ReadString();
                group = packet.ReadString();
            }
            if ((flags & 4) != 0) permissions = packet.ReadInt();
            if (version <= 3)
            {
                if ((flags & 8) != 0)
                {
                    // Version 3 times are 32-bit seconds read as unsigned: the uint cast keeps
                    // large values positive, so -1 read becomes 4294967295.
                    accessTime = (uint)packet.ReadInt();
                    ModifyTime = (uint)packet.ReadInt();
                }
            }
            else
            {
                accessTime = ReadTime(packet, 8);
                createTime = ReadTime(packet, 0x10);
                ModifyTime = ReadTime(packet, 0x20);
                // Read only to move past it; its value is discarded.
                if (version >= 6) ReadTime(packet, 0x8000);
                // Flagged fields that are not kept are still read, so the position stays right for
                // the fields after them.
                if ((flags & 0x40) != 0) packet.ReadBytes();
                if ((flags & 0x200) != 0)
                {
                    packet.ReadInt();
                    if (version >= 6) packet.ReadInt();
                }
                if (version >= 6)
                {
                    if ((flags & 0x800) != 0) packet.ReadByte();
                    if ((flags & 0x1000) != 0) packet.ReadBytes();
                    if ((flags & 0x2000) != 0) packet.ReadInt();
                    if ((flags & 0x4000) != 0) packet.ReadBytes();
                }
            }
            if ((flags & int.MinValue) != 0)
            {
                // The count is followed by that many pairs of strings, all skipped; a count of
                // zero or less reads none.
                for (int count = packet.ReadInt(); count > 0; count--)
                {
                    packet.ReadBytes();
                    packet.ReadBytes();
                }
            }
            // For version 3, permissions 0x41ED give 0x41ED & 0xF000 = 0x4000, a folder, while
            // 0x81A4 gives 0x8000, not a folder.
            IsDir = version >= 4 ? type == 2 : (permissions & 0xF000) == 0x4000;
        }

        /// <summary>
        /// Version 4 on: a 64-bit time when its flag is set, followed by nanoseconds when
        /// subsecond times (256) are flagged.
        /// </summary>
        private long ReadTime(SftpPacket packet, int flag)
        {
            if ((flags & flag) == 0) return 0;
            long time = packet.ReadLong();
            // When 0x100 is set, nanoseconds follow each present time; they are read and
            // discarded, so only whole seconds are kept.
            if ((flags & 0x100) != 0) packet.ReadInt();
            return time;
        }

        internal void SetFlags(int value)
        {
            flags = value;
        }

        internal void SetPermissions(int value)
        {
            permissions = value;
        }

        /// <summary>
        /// Writes the flagged size, owner, permissions and times in the layout of version.
        /// </summary>
        internal void Write(SftpPacket packet, int version)
        {
            // Keeps only flags Write can emit: 0xF for version 3, and 0xBD (size, permissions,
            // access, create, modify, owner) for later versions; for example, flags 0x3F in
            // version 4 write 0x3D.
            int written = flags & (version <= 3 ? 0xF : 0xBD);
            packet.WriteInt(written);
            if (version >= 4) packet.WriteByte(type);
            if ((written & 1) != 0) packet.WriteLong(Size);
            if (version <= 3 && (written & 2) != 0)
            {
                packet.WriteInt(uid);
                packet.WriteInt(gid);
            }
            if (version >= 4 && (written & 0x80) != 0)
            {
                // Owner and group are written as UTF-8 regardless of the session charset.
                packet.WriteString(owner, "UTF-8");
                packet.WriteString(group, "UTF-8");
            }
            if ((written & 4) != 0) packet.WriteInt(permissions);
            if (version <= 3)
            {
                if ((written & 8) != 0)
                {
                    // The times are cut to 32 bits, matching the unsigned 32-bit read.
                    packet.WriteInt((int)accessTime);
                    packet.WriteInt((int)ModifyTime);
                }
                // Version 3 has no separate create and modify fields, so writing stops here.
                return;
            }
            if ((written & 8) != 0) packet.WriteLong(accessTime);
            if ((written & 0x10) != 0) packet.WriteLong(createTime);
            if ((written & 0x20) != 0) packet.WriteLong(ModifyTime);
        }
    }
}

/*
 * Speaks the SFTP protocol over the channel that SessionBase opens. Every public command becomes a
 * numbered action run by Execute, which allows one action at a time through currentAction and
 * syncRoot, connects first when needed, and hands errors to ThrowError. Outgoing requests are
 * built by CreatePacket, given their length and id by SendPacket, and matched to their replies by
 * ReceiveResponse; SendAndReceive joins the two for one round trip. Incoming channel bytes reach
 * ReceiveData, which rebuilds whole packets into receivedPackets for ReceiveResponse to take in
 * order. Remote names are resolved against remotePath through CombinePath, and transfers run as
 * one file or as a batch from pendingCommands, reporting progress to the optional
 * TransferEventSink.
 */
namespace App.Networking
{
    /// <summary>
    /// currentAction, sending, interrupted and waitingForResponse are changed under syncRoot, which
    /// the base pump also uses, so locks taken here nest with those in WaitForData and
    /// ProcessIncoming on the same thread.
    /// </summary>
    internal sealed class SftpSession : SessionBase
    {
        /// <summary>
        /// In POSIX mode, an absolute name wins and a separator is inserted when missing. For
        /// example, ("/home", "a") gives "/home/a". With backslashes allowed, Path.Combine is used
        /// and its backslashes are swapped for PathConstants.Separator.
        /// </summary>
        private string CombinePath(string directory, string name)
        {
            if (!allowBackslash)
            {
                // Null parts count as empty, so (null, "a") gives "a" and ("/home", null) gives
                // "/home/".
                if (directory == null) directory = "";
                if (name == null) name = "";
                if (name.StartsWith("/")) return name;
                if (directory.Length > 0 && !directory.EndsWith("/")) directory += "/";
                return directory + name;
            }
            // Path.Combine returns name alone when name is rooted and otherwise joins with the
            // platform separator; the Replace then turns every backslash, including any inside
            // name, into PathConstants.Separator.
            string combined = System.IO.Path.Combine(directory, name);
            return combined.Replace("\\", PathConstants.Separator);
        }

        /// <summary>
        /// Stays 0 until the INIT exchange of action 1. Request layouts below branch on it: at 4
        /// and above attributes and flags change shape, at 5 and above opens carry an access mask.
        /// </summary>
        public int NegotiatedVersion = 0;
        /// <summary>
        /// Sent in the INIT request, so a change through the ProtocolVersion setting takes effect
        /// only at the next connect.
        /// </summary>
        private int requestedVersion = 3;
        /// <summary>
        /// Only 0 or 1, as SetTransferMode enforces; 1 turns on line-ending conversion and, from
        /// version 4, the text open flag.
        /// </summary>
        private int transferMode = 0;
        /// <summary>
        /// True while SendPacket is writing; other writers wait on it so packets never interleave
        /// on the channel.
        /// </summary>
        private bool sending = false;
        private bool waitingForResponse = false;
        /// <summary>
        /// Set by DisconnectSession and cleared at the start of each action; CheckInterrupted turns
        /// it into error 301.
        /// </summary>
        private bool interrupted = false;
        /// <summary>
        /// Status code of the last STATUS reply read by ReceiveResponse. Reset to 0 before each
        /// round trip, so RealPath, ReadLink and RemoteFileExists can read it right after
        /// SendAndReceive returns.
        /// </summary>
        private int lastStatus = 0;
        private int lastResponseId = 0;
        /// <summary>
        /// Number of the running action, 0 when idle. OpenRemoteFile and StartPendingTransfers
        /// branch on it to choose download or upload behaviour.
        /// </summary>
        private int currentAction = 0;
        /// <summary>
        /// Set by action 1 from OpenChannel and used by SendPacket for writing and by
        /// ReceiveResponse for the window check.
        /// </summary>
        private SessionChannel channel = null;
        private bool resolveInitialPath = true;
        /// <summary>
        /// Current remote folder. Values from RealPath always end with the separator, so
        /// CombinePath appends names without adding another.
        /// </summary>
        private string remotePath = "";
        private string remoteFile = "";
        /// <summary>
        /// Argument of the next action, such as the folder for action 11 or the new name for action
        /// 7.
        /// </summary>
        private string commandPath = "";
        private string localPath = "";
        private bool ignoreCasing = true;
        private IFileStream outputStream = null;
        private IFileStream inputStream = null;
        /// <summary>
        /// Offset where the next single-file transfer starts; both transfer routines reset it to 0
        /// once their transfer has begun.
        /// </summary>
        private long startByte = 0L;
        private int bufferSize = 0;
        /// <summary>
        /// The next fields are ReceiveData's reassembly state: the 4-byte length prefix, the bytes
        /// of it read so far, the payload length and the payload bytes read so far. They persist
        /// between calls because a packet can arrive in several pieces.
        /// </summary>
        private byte[] lengthBytes = null;
        private int lengthBytesRead = 0;
        private int packetLength = 0;
        private byte[] packetBuffer = null;
        private int packetBytesRead = 0;
        /// <summary>
        /// Whole incoming packets in arrival order; ReceiveResponse always takes index 0.
        /// </summary>
        private ObjectList receivedPackets = new ObjectList();
        /// <summary>
        /// 0 while the length prefix is being read, 1 while the payload is.
        /// </summary>
        private int receiveState = 0;
        /// <summary>
        /// Id given to the last numbered request; starting at 0, the first request after INIT gets
        /// 1.
        /// </summary>
        private int requestId = 0;
        /// <summary>
        /// The empty marker means no directory is open, which CloseHandle treats as nothing to
        /// close.
        /// </summary>
        private byte[] directoryHandle = ProtocolBase.EmptyHandle;
        private RemoteFileAttributes fileAttributes = null;
        private string fileTimeFormat = "";
        private ObjectList directoryEntries = new ObjectList();
        private bool overwrite = false;
        private bool allowBackslash = false;
        private TransferEventSink eventSink = null;
        private byte[] serverEol = ProtocolBase.ServerLineEnding;
        private byte[] localEol = ProtocolBase.LocalLineEnding;
        private bool realTimeUpload = false;
        private bool checkInterrupt = true;
        private int realTimeUploadAgeLimit = 1;
        /// <summary>
        /// Flat list of alternating remote and local names, two entries per queued transfer.
        /// </summary>
        private ObjectList pendingCommands = new ObjectList();
        private int simultaneousTransferLimit = 5;
        /// <summary>
        /// Only the values 2 and 3 are sent as an extra byte in path canonicalization requests.
        /// </summary>
        private int realPathControlFlag = 1;
        private string[] ignoredEntries = new string[0];
        /// <summary>
        /// Incoming packets longer than the larger of this and bufferSize + 256 are rejected by
        /// ReceiveData.
        /// </summary>
        private const int MaxPacketLength = 262144;

        public SftpSession(object owner, object context) : base(owner, context)
        {
            // Events are raised only through a TransferEventSink; with any other owner every Raise
            // method here does nothing.
            if (owner is TransferEventSink)
            {
                eventSink = (TransferEventSink)owner;
            }
            // Holds the 4-byte big-endian length prefix while ReceiveData collects it.
            lengthBytes = new byte[4];
            ((IConnectionControl)this).SetKeepAlive(true);
            ((IConnectionControl)this).SetNoDelay(true);
            // Also allocates packetBuffer, which ReceiveData needs before the first byte arrives.
            SetBufferSize(32768);
            SetCharset("UTF-8");
            // Window and packet sizes apply to channels opened afterwards, so they have to be set
            // before action 1 calls OpenChannel.
            SetWindowSize(262144);
            SetMaxPacketSize(262144);
        }

        public override void AttachEventSink(object owner)
        {
            // An owner that is not a sink leaves the previous eventSink in place while still being
            // passed to the base.
            if (owner is TransferEventSink)
            {
                eventSink = (TransferEventSink)owner;
            }
            base.AttachEventSink(owner);
        }

        public void RunAction(int action)
        {
            // Same path as every other command: Execute checks for a busy session and connects
            // first when the action needs it.
            Execute(action);
        }

        public void SetLocalFile(string path)
        {
            // Execute clears commandPath after every action except 1, so each command sets it
            // again right before running.
            commandPath = path;
        }

        public ObjectList GetDirectoryListing()
        {
            return directoryEntries;
        }

        public bool IsIdle()
        {
            // Only currentAction is checked, so this is false during a connect nested inside
            // another action.
            return currentAction == 0;
        }

        public void SetIgnoreCasing(bool value)
        {
            ignoreCasing = value;
        }

        public bool IsIgnoringCasing()
        {
            return ignoreCasing;
        }

        /// <summary>
        /// Clamps the size to 4096..131072. The receive buffer keeps 256 bytes of headroom for
        /// packet overhead and is at least 32768. For example, 200000 gives a 131072 block and a
        /// 131328-byte buffer.
        /// </summary>
        public void SetBufferSize(int size)
        {
            bufferSize = System.Math.Max(4096, System.Math.Min(size, 131072));
            int capacity = System.Math.Max(bufferSize + 256, 32768);
            packetBuffer = new byte[capacity];
        }

        public int GetBufferSize()
        {
            return bufferSize;
        }

        private string GetLocalEol()
        {
            // Each char is one byte in Latin-1, so the line ending round-trips unchanged between
            // the setting text and the byte array.
            return CertificateHelper.Latin1Text(localEol);
        }

        private void SetLocalEol(string value)
        {
            localEol = CertificateHelper.Latin1Bytes(value);
        }

        private string GetServerEol()
        {
            return CertificateHelper.Latin1Text(serverEol);
        }

        private void SetServerEol(string value)
        {
            serverEol = CertificateHelper.Latin1Bytes(value);
        }

        public void SetTransferMode(int mode)
        {
            // Any other value throws 202 and leaves the previous mode in place.
            if (!(mode == 0 || mode == 1))
            {
                throw new SftpException(202, "TransferMode must be either tmBinary or tmASCII.");
            }
            transferMode = mode;
        }

        public int GetTransferMode()
        {
            return transferMode;
        }

        public void SetOverwriteExisting(bool value)
        {
            overwrite = value;
        }

        public bool IsOverwriteExisting()
        {
            return overwrite;
        }

        public void SetLocalPath(string path)
        {
            localPath = path;
        }

        public string GetLocalPath()
        {
            return localPath;
        }

        public void SetRemoteFile(string path)
        {
            remoteFile = path;
            // Clearing the cached attributes makes the next GetFileProperties fetch them for the
            // new file.
            fileAttributes = null;
        }

        public string GetRemoteFile()
        {
            return remoteFile;
        }

        public long GetStartByte()
        {
            return startByte;
        }

        public void SetStartByte(long value)
        {
            startByte = value;
        }

        public void ChangeDirectory(string path)
        {
            // Holding syncRoot across Execute keeps the folder change atomic; the locks Execute
            // takes on the same object nest inside this one.
            lock (syncRoot)
            {
                SetLocalFile(path);
                Execute(11);
            }
        }

        public string GetCurrentDirectory()
        {
            lock (syncRoot)
            {
                // Locked so a caller never reads remotePath while action 11 is assigning it.
                return remotePath;
            }
        }

        public void SetResolveInitialPath(bool value)
        {
            resolveInitialPath = value;
        }

        public bool IsResolvingInitialPath()
        {
            return resolveInitialPath;
        }

        public void UploadFile()
        {
            // Action 4 uploads from the start, while ResumeUpload's action 5 continues at the
            // current remote size.
            Execute(4);
        }

        public void DeleteFile(string path)
        {
            SetLocalFile(path);
            Execute(6);
        }

        public void DownloadFile()
        {
            Execute(3);
        }

        public override void Connect()
        {
            Execute(1);
        }

        public void ListDirectory()
        {
            Execute(8);
        }

        protected internal override void OpenSession()
        {
            // Action 1 calls base.OpenSession itself, so the base's connected state and Connected
            // event still come first.
            Execute(1);
        }

        public void CreateDirectory(string path)
        {
            SetLocalFile(path);
            Execute(9);
        }

        public void RemoveDirectory(string path)
        {
            SetLocalFile(path);
            Execute(10);
        }

        public void RenameFile(string newName)
        {
            // The old name is remoteFile, resolved against remotePath when action 7 runs.
            SetLocalFile(newName);
            Execute(7);
        }

        public void SetUploadStream(IFileStream stream)
        {
            inputStream = stream;
        }

        public void ResumeUpload()
        {
            Execute(5);
        }

        public void SetDownloadStream(IFileStream stream)
        {
            outputStream = stream;
        }

        public void UpdateFileProperties()
        {
            // Action 12 throws 1100 unless SetFileProperties has supplied the attributes first.
            this.RunAction(12);
        }

        /// <summary>
        /// Entries are stored as remote then local, and StartPendingTransfers reads them back in
        /// that order.
        /// </summary>
        public void AddPendingCommand(string localFile, string remoteName)
        {
            lock (syncRoot)
            {
                // StartPendingTransfers takes index 0 as remote and index 1 as local, so both
                // entries are added under one lock to stay paired.
                pendingCommands.Add(remoteName);
                pendingCommands.Add(localFile);
            }
        }

        public void ClearPendingCommands()
        {
            lock (syncRoot)
            {
                pendingCommands.Clear();
            }
        }

        /// <summary>
        /// Each branch either returns the current value for a query or stores the new one and falls
        /// to the empty result at the end; names not matched here go to the base, which handles
        /// Timeout, LogPackets and the transport's settings.
        /// </summary>
        protected internal override string ReadSessionSetting(SettingsReader setting)
        {
            if (setting.IsNamed("FileTimeFormat"))
            {
                if (setting.IsQuery()) return fileTimeFormat;
                fileTimeFormat = setting.GetValue();
            }
            else if (setting.IsNamed("TransferMode"))
            {
                if (setting.IsQuery()) return "" + GetTransferMode();
                // A value other than 0 or 1 throws 202 from SetTransferMode and leaves the setting
                // unchanged.
                SetTransferMode(setting.GetInt());
            }
            else if (setting.IsNamed("DisableRealPath"))
            {
                if (setting.IsQuery()) return "" + !IsResolvingInitialPath();
                // The setting is the inverse of resolveInitialPath, so setting it true stops path
                // canonicalization on connect and on folder changes.
                SetResolveInitialPath(!setting.GetBool());
            }
            else if (setting.IsNamed("MaxFileData"))
            {
                if (setting.IsQuery()) return "" + GetBufferSize();
                // A query returns the clamped size, so setting 1000 reads back as 4096.
                SetBufferSize(setting.GetInt());
            }
            else if (setting.IsNamed("ProtocolVersion"))
            {
                if (setting.IsQuery()) return "" + requestedVersion;
                // Only the next INIT uses this; an open session keeps its NegotiatedVersion.
                requestedVersion = setting.GetInt();
            }
            else if (setting.IsNamed("IgnoreFileMaskCasing"))
            {
                if (setting.IsQuery()) return "" + IsIgnoringCasing();
                this.SetIgnoreCasing(setting.GetBool());
            }
            else if (setting.IsNamed("StartByte"))
            {
                if (setting.IsQuery()) return "" + GetStartByte();
                SetStartByte(setting.GetLong());
            }
            else if (setting.IsNamed("ResetRemotePath"))
            {
                if (setting.IsQuery()) return remotePath;
                // Sets the folder verbatim without a canonicalization request, unlike action 11.
                ResetRemotePath(setting.GetValue());
            }
            else if (setting.IsNamed("LocalEOL"))
            {
                if (setting.IsQuery()) return "" + GetLocalEol();
                SetLocalEol(setting.GetValue());
            }
            else if (setting.IsNamed("ServerEOL"))
            {
                if (setting.IsQuery()) return "" + GetServerEol();
                SetServerEol(setting.GetValue());
            }
            else if (setting.IsNamed("RealTimeUpload"))
            {
                if (setting.IsQuery()) return "" + realTimeUpload;
                realTimeUpload = setting.GetBool();
            }
            else if (setting.IsNamed("CheckInterrupt"))
            {
                if (setting.IsQuery()) return "" + checkInterrupt;
                checkInterrupt = setting.GetBool();
            }
            else if (setting.IsNamed("RealTimeUploadAgeLimit"))
            {
                if (setting.IsQuery()) return "" + realTimeUploadAgeLimit;
                realTimeUploadAgeLimit = setting.GetInt();
            }
            else if (setting.IsNamed("IgnoreEntries"))
            {
                if (setting.IsQuery()) return CertificateHelper.Join(ignoredEntries, ",");
                // The query joins with commas, so a list set and queried round-trips as
                // comma-separated text.
                ignoredEntries = CertificateHelper.Split(setting.GetValue(), ",", true, false);
            }
            else if (setting.IsNamed("SimultaneousTransferLimit"))
            {
                if (setting.IsQuery()) return "" + this.simultaneousTransferLimit;
                this.simultaneousTransferLimit = setting.GetInt();
            }
            else
            {
                // NegotiatedProtocolVersion is read-only; setting it falls through to the checks
                // below.
                if (setting.IsNamed("NegotiatedProtocolVersion") && setting.IsQuery())
                {
                    return "" + NegotiatedVersion;
                }
                if (setting.IsNamed("RealPathControlFlag"))
                {
                    if (setting.IsQuery()) return "" + realPathControlFlag;
                    realPathControlFlag = setting.GetInt();
                }
                else if (setting.IsNamed("AllowBackslashInName"))
                {
                    if (setting.IsQuery()) return "" + allowBackslash;
                    allowBackslash = setting.GetBool();
                }
                else
                {
                    // ReadLink and SendSFTPPacket act only on set, and return the result as the
                    // setting's value.
                    if (setting.IsNamed("ReadLink") && !setting.IsQuery())
                    {
                        return ReadLink(setting.GetValue());
                    }
                    if (setting.IsNamed("SendSFTPPacket") && !setting.IsQuery())
                    {
                        return SendRawPacket(setting.GetValue());
                    }
                    // Unknown names reach the base, which returns the transport's answer.
                    return base.ReadSessionSetting(setting);
                }
            }
            return "";
        }

        /// <summary>
        /// Outgoing packets still start with the 4-byte length, so fields begin at offset 4.
        /// Incoming packets have it stripped. The dump pads the last row to 16 columns, and a count
        /// that is already a multiple of 16 gets one blank row.
        /// </summary>
        public static string FormatPacketLog(SftpPacket packet, bool outgoing, bool includeDump)
        {
            TextLog text = new TextLog();
            TextLog ascii = new TextLog();
            text.Append("[SFTP] ");
            text.Append(outgoing ? "Outgoing" : "Incoming");
            text.Append(" packet type ");
            // Incoming packets were stored with their length prefix removed, so their type byte is
            // at 0.
            int offset = outgoing ? 4 : 0;
            string typeName = "------";
            // The numeric type is printed in parentheses before its name, and "------" is printed
            // for a type not listed.
            text.Append("(" + packet.ByteAt(offset) + ")");
            switch (packet.ByteAt(offset))
            {
                case 1: typeName = "SSH_FXP_INIT"; break;
                case 2: typeName = "SSH_FXP_VERSION"; break;
                case 3: typeName = "SSH_FXP_OPEN"; break;
                case 4: typeName = "SSH_FXP_CLOSE"; break;
                case 5: typeName = "SSH_FXP_READ"; break;
                case 6: typeName = "SSH_FXP_WRITE"; break;
                case 7: typeName = "SSH_FXP_LSTAT"; break;
                case 8: typeName = "SSH_FXP_FSTAT"; break;
                case 9: typeName = "SSH_FXP_SETSTAT"; break;
                case 10: typeName = "SSH_FXP_FSETSTAT1"; break;
                case 11: typeName = "SSH_FXP_OPENDIR"; break;
                case 12: typeName = "SSH_FXP_READDIR"; break;
                case 13: typeName = "SSH_FXP_REMOVE"; break;
                case 14: typeName = "SSH_FXP_MKDIR"; break;
                case 15: typeName = "SSH_FXP_RMDIR"; break;
                case 16: typeName = "SSH_FXP_REALPATH"; break;
                case 17: typeName = "SSH_FXP_STAT"; break;
                case 18: typeName = "SSH_FXP_RENAME"; break;
                case 19: typeName = "SSH_FXP_READLINK"; break;
                case 20: typeName = "SSH_FXP_SYMLINK"; break;
                case 101: typeName = "SSH_FXP_STATUS"; break;
                case 102: typeName = "SSH_FXP_HANDLE"; break;
                case 103: typeName = "SSH_FXP_DATA"; break;
                case 104: typeName = "SSH_FXP_NAME"; break;
                case 105: typeName = "SSH_FXP_ATTRS"; break;
            }
            text.Append(typeName);
            // The copy gets its own read position, so logging never moves the position of the
            // packet being sent or received.
            SftpPacket reader = new SftpPacket(packet.ToArray());
            reader.SetPosition(offset);
            long length = 0L;
            switch (packet.ByteAt(offset))
            {
                // A READ request holds type, id, handle string and 64-bit offset, then the 32-bit
                // length requested.
                case 5:
                    reader.ReadByte(); reader.ReadInt(); reader.ReadString(); reader.ReadLong();
                    // The masks read the 32-bit length as unsigned.
                    length = reader.ReadInt() & 4294967295L;
                    text.Append(" (Len=" + length + ")");
                    break;
                case 6:
                    // For WRITE the field read after the offset is the 4-byte length of the data
                    // string.
                    reader.ReadByte(); reader.ReadInt(); reader.ReadString(); reader.ReadLong();
                    length = reader.ReadInt() & 4294967295L;
                    text.Append(" (Len=" + length + ")");
                    break;
                case 17:
                    reader.ReadByte(); reader.ReadInt();
                    text.Append(" (Path=" + reader.ReadString("UTF-8") + ")");
                    break;
                // An incoming DATA packet has its type at 0, then the id, then the length of its
                // data.
                case 103:
                    reader.ReadByte(); reader.ReadInt();
                    text.Append(" (Len=" + reader.ReadInt() + ")");
                    break;
            }
            if (includeDump)
            {
                byte[] data = packet.GetBuffer();
                int count = packet.GetLength() - offset;
                // For example, 20 bytes give 20 + (16 - 4) = 32, two rows of which the second
                // shows 4 bytes and 12 blanks.
                int padded = count + (16 - count % 16);
                text.Append(data[offset]);
                text.Append(".");
                int position = 0;
                while (position < padded)
                {
                    text.Append("\r\n");
                    // Each row starts with its offset as four hex digits.
                    text.Append(CertificateHelper.Hex(position, 4, true));
                    text.Append("  ");
                    ascii.SetLength(0);
                    for (int column = 0; column < 16; column++)
                    {
                        char shown;
                        if (position < count)
                        {
                            text.Append(CertificateHelper.Hex(data[offset + position], 1, true));
                            int value = data[offset + position];
                            // Bytes 32 to 126 appear as their character in the text column, all
                            // others as a dot.
                            shown = (value >= 32 && value <= 126) ? (char)value : '.';
                        }
                        else
                        {
                            text.Append("  ");
                            shown = ' ';
                        }
                        text.Append(' ');
                        ascii.Append(shown);
                        position++;
                    }
                    text.Append("  ").Append(ascii.GetText());
                }
            }
            return text.GetText();
        }

        private void LogPacket(SftpPacket packet, bool outgoing)
        {
            // Off by default; only the LogPackets setting turns this on, and the hex dump is never
            // included.
            if (!IsLoggingPackets()) return;
            Log(FormatPacketLog(packet, outgoing, false));
        }

        private void ResetRemotePath(string path)
        {
            remotePath = path;
        }

        private bool IsTransferring()
        {
            lock (syncRoot)
            {
                // A directory listing counts as a transfer, so it too is interrupted rather than
                // torn down at once.
                return currentAction == 3 || currentAction == 4 || currentAction == 5 || currentAction == 8;
            }
        }

        /// <summary>
        /// During a download, upload or listing, this only sets interrupted. The transfer loop then
        /// throws at its next check. When idle, it tears down the connection at once. A second call
        /// while interrupted is already set does nothing.
        /// </summary>
        internal override void DisconnectSession()
        {
            if (!IsConnected()) return;
            bool idle = !IsTransferring();
            lock (syncRoot)
            {
                // interrupted stays set until the next action clears it, so repeated calls before
                // then return here.
                if (interrupted) return;
                interrupted = true;
                // Wakes threads waiting on syncRoot so a running transfer reaches its next
                // interrupt check sooner.
                MonitorSignal.PulseAll(syncRoot);
            }
            if (idle)
            {
                // The base closes the channel and transport; CloseConnection then clears state and
                // raises Disconnected with code 0.
                base.DisconnectSession();
                CloseConnection(false, false);
            }
        }

        private string GetPathRoot()
        {
            // With backslashes allowed and a backslash root, "/" is used, so absolute POSIX names
            // are still recognized.
            if (allowBackslash && ProtocolBase.RootPath.Equals("\\")) return "/";
            return ProtocolBase.RootPath;
        }

        /// <summary>
        /// Runs one numbered action. Only one may run at a time: any other action while
        /// currentAction is non-zero throws 143. Action 0 disconnects instead, and actions other
        /// than 1, 2 and 11 first open the session if it is not connected. Errors are passed to ThrowError()
        /// rather than thrown from here.
        /// </summary>
        private void Execute(int action)
        {
            // Saved before locking so the finally block can restore it. This also lets the nested
            // RunAction(1) issued from inside the lock return currentAction to 0 after it
            // finishes.
            int previousAction = currentAction;
            lock (syncRoot)
            {
                // Action 0 skips the busy check, so a disconnect can be asked for while another
                // action runs.
                if (action == 0)
                {
                    DisconnectSession();
                    return;
                }
                if (currentAction != 0)
                {
                    throw new SftpException(143, "Busy performing current action.");
                }
                switch (action)
                {
                    case 1:
                    case 2:
                    case 11:
                        break;
                    default:
                        if (!IsConnected())
                        {
                            // The nested connect runs while currentAction is still 0 and restores
                            // it to 0 when done. Because action 1 leaves commandPath alone, an
                            // argument already set for the outer action survives the connect.
                            this.RunAction(1);
                        }
                        break;
                }
                // Set while still inside the lock, so a second caller arriving now sees the busy
                // state and gets 143.
                currentAction = action;
                interrupted = false;
            }
            // Restarts the timeout clock that WaitForData checks; Dispatch restarts it again each
            // time something arrives.
            StartClock();
            try
            {
                try
                {
                    switch (action)
                    {
                        case 1:
                            {
                                // Marks the session connected and raises Connected before the
                                // channel exists, so IsConnected is true for the rest of the
                                // exchange.
                                base.OpenSession();
                                StartClock();
                                // If the server refuses the sftp subsystem, a plain shell is
                                // requested on the same channel and the INIT exchange is attempted
                                // over it.
                                channel = OpenChannel("session");
                                try
                                {
                                    SendChannelRequest(channel, "subsystem", "sftp");
                                }
                                catch (SftpException)
                                {
                                    Log("Request for sftp subsystem failed; attempting fallback.");
                                    SendChannelRequest(channel, "shell", null);
                                }
                                // INIT carries the version right after the type byte, with no
                                // request id.
                                SftpPacket request = CreatePacket(1);
                                request.WriteInt(requestedVersion);
                                // A VERSION reply has no id, so ReceiveResponse skips the id check
                                // for it.
                                SftpPacket reply = SendAndReceive(request, 2, 0, "FXP initialization");
                                // The reply's read position is already past its type byte, so this
                                // first int is the server's version.
                                int serverVersion = reply.ReadInt();
                                // Uses the lower of the requested and server versions. For
                                // example, requesting 3 from a server offering 6 yields 3.
                                NegotiatedVersion = System.Math.Min(requestedVersion, serverVersion);
                                // Version replies above 3 may carry name/data extension pairs
                                // after the version. Only "newline" is used, and it replaces the
                                // server line ending for ASCII conversion.
                                if (NegotiatedVersion > 3)
                                {
                                    // Pairs are read until the packet is used up; the loop stops
                                    // at the first "newline" entry.
                                    while (reply.GetPosition() < reply.GetLength())
                                    {
                                        string extensionName = reply.ReadString();
                                        string extensionData = reply.ReadString();
                                        if (extensionName.Equals("newline"))
                                        {
                                            serverEol = CertificateHelper.Latin1Bytes(extensionData);
                                            break;
                                        }
                                    }
                                }
                                Log("Negotiated SFTP protocol draft version: " + NegotiatedVersion);
                                if (resolveInitialPath)
                                {
                                    // A failure here is reported as an error event and does not
                                    // fail the connect.
                                    ResolveInitialRemotePath();
                                }
                                break;
                            }
                        case 2:
                            // Action 2 sends no request; it still passes the busy check and the
                            // finally block, which dispatches pending input.
                            break;
                        case 3:
                            DoDownload();
                            break;
                        case 4:
                        case 5:
                            DoUpload();
                            break;
                        case 6:
                            {
                                string target = "";
                                // A name starting with the path root is sent as given; any other
                                // name is joined to remotePath.
                                if (commandPath.StartsWith(GetPathRoot()))
                                {
                                    target = commandPath;
                                }
                                else
                                {
                                    target = this.CombinePath(remotePath, commandPath);
                                }
                                // REMOVE takes only the path; success is a STATUS of 0, and any
                                // other status throws 1103.
                                SftpPacket request = CreatePacket(13);
                                request.WriteString(target, GetCharset());
                                SendAndReceive(request, 101, 0, "File delete");
                                break;
                            }
                        case 7:
                            {
                                string newName = commandPath;
                                if (!commandPath.StartsWith(GetPathRoot()))
                                {
                                    newName = this.CombinePath(remotePath, newName);
                                }
                                // Refused before any request is sent, so nothing reaches the
                                // server.
                                if (NegotiatedVersion == 1)
                                {
                                    throw new SftpException(1104, "Server does not support renaming (version " + NegotiatedVersion + ").");
                                }
                                // The source name always comes from remotePath plus remoteFile,
                                // even when remoteFile is absolute. Only the new name is checked
                                // against the path root.
                                string oldName = this.CombinePath(remotePath, remoteFile);
                                SftpPacket request = CreatePacket(18);
                                request.WriteString(oldName, GetCharset());
                                request.WriteString(newName, GetCharset());
                                SendAndReceive(request, 101, 0, "File rename");
                                break;
                            }
                        case 8:
                            ReadDirectory();
                            break;
                        case 9:
                            {
                                // Creates each missing path component in turn, like mkdir -p. For
                                // example, "a/b" under "/home/" checks and creates "/home/a" and
                                // then "/home/a/b". An empty attribute flags word is sent; from
                                // version 4 on, a type byte of 2 follows.
                                string current = null;
                                // A leading separator starts the walk at "/"; otherwise at the
                                // current folder.
                                if (commandPath.StartsWith(PathConstants.Separator))
                                {
                                    current = "/";
                                }
                                else
                                {
                                    current = remotePath;
                                }
                                // Empty parts are dropped, so "a//b" or "a/b/" still walks two
                                // components.
                                string[] parts = CertificateHelper.SplitNonEmpty(commandPath, PathConstants.Separator);
                                for (int index = 0; index < parts.Length; index++)
                                {
                                    current = this.CombinePath(current, parts[index]);
                                    // Each component is checked with a STAT first, so existing
                                    // folders are passed over rather than failing the MKDIR.
                                    if (!RemoteFileExists(current))
                                    {
                                        SftpPacket request = CreatePacket(14);
                                        request.WriteString(current, GetCharset());
                                        request.WriteInt(0);
                                        if (NegotiatedVersion >= 4)
                                        {
                                            request.WriteByte(2);
                                        }
                                        SendAndReceive(request, 101, 0, "Make directory");
                                    }
                                }
                                break;
                            }
                        case 10:
                            {
                                string target = "";
                                if (commandPath.StartsWith(PathConstants.Separator))
                                {
                                    target = commandPath;
                                }
                                else
                                {
                                    target = this.CombinePath(remotePath, commandPath);
                                }
                                SftpPacket request = CreatePacket(15);
                                request.WriteString(target, GetCharset());
                                SendAndReceive(request, 101, 0, "Remove directory");
                                break;
                            }
                        case 11:
                            {
                                // An empty argument re-resolves the current folder as ".". The
                                // result is canonicalized only while connected and with
                                // resolveInitialPath set. The cached listing is cleared because it
                                // belongs to the old folder.
                                string target = commandPath;
                                if (target == null || target.Length == 0)
                                {
                                    target = ".";
                                }
                                // With no current folder the argument is used as given, so "."
                                // stays "." until canonicalized.
                                if (remotePath != null && remotePath.Length > 0)
                                {
                                    target = this.CombinePath(remotePath, target);
                                }
                                if (IsConnected() && resolveInitialPath)
                                {
                                    // RealPath throws 1106 for a missing folder, leaving
                                    // remotePath unchanged; its result ends with the separator.
                                    target = RealPath(target);
                                }
                                remotePath = target;
                                directoryEntries.Clear();
                                break;
                            }
                        case 12:
                            {
                                if (fileAttributes == null)
                                {
                                    throw new SftpException(1100, "FileAttributes must be set to a valid value before attempting to update remote file properties.");
                                }
                                RemoteFileHandle handle = null;
                                // From version 4 on, attributes are set through an open handle
                                // (FSETSTAT). Otherwise they are set by path (SETSTAT). The handle
                                // is closed in finally, and the attributes are then read back so
                                // fileAttributes reflects the server.
                                try
                                {
                                    if (NegotiatedVersion >= 4)
                                    {
                                        // With currentAction 12, OpenRemoteFile fetches no
                                        // existing attributes and opens with its own flag value.
                                        handle = OpenRemoteFile(remoteFile, startByte);
                                    }
                                    SftpPacket request;
                                    if (handle != null)
                                    {
                                        request = CreatePacket(10);
                                        request.WriteBytes(handle.GetHandle());
                                    }
                                    else
                                    {
                                        // Version 3 and below resolve the name against remotePath
                                        // every time, even when remoteFile is absolute.
                                        string target = this.CombinePath(remotePath, remoteFile);
                                        request = CreatePacket(9);
                                        request.WriteString(target, GetCharset());
                                    }
                                    fileAttributes.Write(request, NegotiatedVersion);
                                    SendAndReceive(request, 101, 0, "Set file properties");
                                }
                                finally
                                {
                                    // A handle is closed only if one was opened and the connection
                                    // is still up to carry the CLOSE.
                                    if (NegotiatedVersion >= 4 && IsConnected() && handle != null)
                                    {
                                        CloseFileHandle(handle.GetHandle());
                                    }
                                }
                                // Runs only when the set succeeded; a failure leaves the
                                // attributes that were going to be written in fileAttributes.
                                fileAttributes = FetchAttributes(remoteFile);
                                break;
                            }
                        case 13:
                            // Action 13 only reads attributes; GetFileProperties runs it when
                            // nothing is cached.
                            fileAttributes = FetchAttributes(remoteFile);
                            break;
                    }
                }
                catch (SftpException error)
                {
                    ThrowError(error);
                }
            }
            finally
            {
                // Stops the clock that StartClock began, whether the action succeeded or threw.
                StopClock();
                lock (syncRoot)
                {
                    // The command argument is kept after a session open but cleared after every
                    // other action, so each command must set it again.
                    if (currentAction != 1)
                    {
                        commandPath = "";
                    }
                    // Restores the value saved at entry, 0 for a top-level action, which makes the
                    // session idle again.
                    currentAction = previousAction;
                    // Hands on anything that arrived during the action, such as a channel close,
                    // before the lock is released.
                    ProcessPending();
                }
            }
        }

        /// <summary>
        /// Tries remotePath first, then "." if remotePath was not already ".". Each failure is
        /// reported as an error event rather than thrown. If both fail, remotePath becomes empty.
        /// </summary>
        private void ResolveInitialRemotePath()
        {
            try
            {
                remotePath = RealPath(remotePath);
                return;
            }
            catch (SftpException error)
            {
                ReportError(error.GetCode(), "Could not resolve initial remote path \"" + remotePath + "\": " + error.GetMessage());
            }
            try
            {
                // When remotePath was already ".", the second attempt is skipped and remotePath
                // ends up empty.
                if (!remotePath.Equals("."))
                {
                    remotePath = RealPath(".");
                    return;
                }
            }
            catch (SftpException error)
            {
                ReportError(error.GetCode(), "Could not resolve initial remote path \".\": " + error.GetMessage());
            }
            remotePath = "";
        }

        private RemoteFileAttributes FetchAttributes(string path)
        {
            // Names not starting with the path root are taken as relative to remotePath.
            if (!path.StartsWith(GetPathRoot()))
            {
                path = this.CombinePath(remotePath, path);
            }
            SftpPacket request = CreatePacket(17);
            request.WriteString(path, GetCharset());
            if (NegotiatedVersion >= 4)
            {
                // From version 4 a STAT request also carries a flags word, here a fixed value.
                request.WriteInt(65535);
            }
            // Only ATTRS passes; any non-zero status throws 1103 instead of returning.
            SftpPacket reply = SendAndReceive(request, 105, 0, "Get file properties");
            return new RemoteFileAttributes(reply, NegotiatedVersion);
        }

        /// <summary>
        /// Lays out length placeholder, type byte and, except for INIT, an id placeholder.
        /// SendPacket fills both in, so a packet built here must go through SendPacket.
        /// </summary>
        private SftpPacket CreatePacket(byte type)
        {
            SftpPacket packet = new SftpPacket();
            // Placeholder for the length prefix that SendPacket fills in.
            packet.WriteInt(0);
            packet.WriteByte(type);
            if (type != 1)
            {
                // Placeholder for the request id at offset 5, also filled in by SendPacket.
                packet.WriteInt(0);
            }
            return packet;
        }

        /// <summary>
        /// Sends one request and waits for its reply. waitingForResponse is cleared and waiters
        /// signalled even when the send or the wait throws.
        /// </summary>
        private SftpPacket SendAndReceive(SftpPacket request, byte expectedType, int allowedStatus, string operation)
        {
            try
            {
                lock (syncRoot)
                {
                    waitingForResponse = true;
                    // Cleared so a caller reading lastStatus after this call never sees a code
                    // left by an earlier reply.
                    lastStatus = 0;
                }
                SendPacket(request);
                // requestId is read after SendPacket has numbered the request, so it is the id
                // just sent.
                return ReceiveResponse(expectedType, allowedStatus, requestId, operation);
            }
            finally
            {
                lock (syncRoot)
                {
                    waitingForResponse = false;
                    MonitorSignal.PulseAll(syncRoot);
                }
            }
        }

        private string SendRawPacket(string text)
        {
            // The hex text becomes the packet body after a 4-byte length placeholder.
            byte[] payload = FromHex(text);
            SftpPacket packet = new SftpPacket();
            packet.WriteInt(0);
            packet.WriteRaw(payload);
            // Expected type 0 with allowed status -1 skips the type and status checks, so any
            // reply comes back. SendPacket still fills the length and, unless the first payload
            // byte is 1, writes a fresh id over bytes 5 to 8.
            SftpPacket reply = SendAndReceive(packet, 0, -1, "");
            // The reply's full array, starting at its type byte, is returned as hex text.
            return ToHex(reply.ToArray());
        }

        protected internal override bool IsReadyForCommands()
        {
            // Sending also waits while rekeying is set.
            return base.IsReadyForCommands() && !rekeying;
        }

        /// <summary>
        /// Only one packet is written at a time. Writers wait on syncRoot while another send is in
        /// progress and until the session accepts commands.
        /// </summary>
        private void SendPacket(SftpPacket packet)
        {
            lock (syncRoot)
            {
                // WaitForData pumps incoming data while waiting, so the thread that holds the send
                // can finish, and it throws once Timeout passes with nothing arriving.
                while (sending)
                {
                    WaitForData();
                }
                while (!IsReadyForCommands())
                {
                    WaitForData();
                }
                // Claimed under the lock; the write itself happens outside it, with only sending
                // keeping other writers out.
                sending = true;
            }
            try
            {
                // Fills in the 4-byte length prefix, counting everything after it. The request id
                // at offset 5 is incremented per packet and also stored in requestId, which
                // SendAndReceive and pipelined writes use for matching. INIT (type 1) has no id
                // field.
                packet.SetInt(0, packet.GetLength() - 4);
                // The type byte sits at offset 4, right after the length prefix.
                if (packet.ByteAt(4) != 1)
                {
                    // Pre-increment, so the third numbered packet carries id 3, and requestId then
                    // holds 3 for SendAndReceive.
                    packet.SetInt(5, requestId = requestId + 1);
                }
                // SessionChannel.Write splits the packet into pieces of at most the maximum packet
                // size.
                channel.Write(packet.GetBuffer(), 0, packet.GetLength());
            }
            finally
            {
                // Logging sits in finally, so a packet is logged even when writing it threw.
                LogPacket(packet, true);
                lock (syncRoot)
                {
                    sending = false;
                    MonitorSignal.PulseAll(syncRoot);
                }
            }
        }

        /// <summary>
        /// Waits until a packet is queued, then takes the oldest one. Responses are matched
        /// strictly in order, so a reply carrying any id other than expectedId fails, whatever the
        /// order the server answers in. A version reply (type 2) carries no id and skips the check.
        /// </summary>
        protected internal SftpPacket ReceiveResponse(int expectedType, int allowedStatus, int expectedId, string operation)
        {
            lock (syncRoot)
            {
                waitingForResponse = true;
                try
                {
                    while (receivedPackets.Count == 0)
                    {
                        WaitForData();
                        // Checked after each wait, so a disconnect while waiting becomes error
                        // 1001 instead of another wait.
                        if (!IsConnected())
                        {
                            throw new SftpException(1001, "Encountered error while waiting for packet: server disconnected.");
                        }
                    }
                }
                finally
                {
                    waitingForResponse = false;
                    MonitorSignal.PulseAll(syncRoot);
                }
            }
            // The oldest queued packet is always taken, whatever reply the caller expects.
            SftpPacket response = (SftpPacket)receivedPackets[0];
            receivedPackets.RemoveAt(0);
            int type = PacketReader.TypeOf(response);
            if (type != 2)
            {
                // ReceiveData already read the type byte, so this int is the id that follows it.
                lastResponseId = response.ReadInt();
                if (lastResponseId != expectedId)
                {
                    throw new SftpException(1105, operation + " failed: received invalid response from server (expected response id " + expectedId + "; received " + lastResponseId + ").");
                }
            }
            // When allowedStatus is -1, type and status checks are skipped, and any packet is
            // returned as is (used for raw packets). Otherwise a STATUS reply passes if its code
            // is 0 or equals allowedStatus, and the code is kept in lastStatus for the caller.
            if (allowedStatus != -1)
            {
                if (type == 101)
                {
                    // In a STATUS reply the status code follows the id.
                    lastStatus = response.ReadInt();
                    if (lastStatus != 0 && lastStatus != allowedStatus)
                    {
                        string detail = null;
                        // Before protocol version 3, a STATUS reply carries no message text, so
                        // the fixed table supplies one. A code of 9 or more would fall outside
                        // that table.
                        if (NegotiatedVersion > 2)
                        {
                            detail = response.ReadString(GetCharset());
                        }
                        else
                        {
                            // For example, status 2 under version 2 reads "no such file" from the
                            // table, giving "Open remote file failed [2]: no such file."
                            detail = StatusMessages[lastStatus];
                        }
                        // The code appears in brackets, a server or table text follows after a
                        // colon, and a period is added when missing.
                        string message = operation + " failed [" + lastStatus + "]";
                        if (detail != null && detail.Length > 0)
                        {
                            message = message + ": " + detail;
                        }
                        if (!message.EndsWith("."))
                        {
                            message += ".";
                        }
                        throw new SftpException(1103, message);
                    }
                }
                else if (type != expectedType)
                {
                    // A STATUS reply that passes returns even when expectedType was another type,
                    // which is why callers test the reply type themselves.
                    throw new SftpException(1105, operation + " failed: received invalid response from server (expected response type " + expectedType + "; received " + type + ").");
                }
            }
            // Waits until the channel reports a window above zero before the response is returned.
            while (channel.GetWindow() <= 0L)
            {
                WaitForData();
            }
            // Logged only after every check passed; a rejected reply throws before this.
            LogPacket(response, false);
            return response;
        }

        private void CloseHandle(byte[] handle)
        {
            // Without a connection no CLOSE is sent and no error is raised.
            if (!IsConnected()) return;
            // A handle equal to the empty marker is never sent for closing. This makes closing an
            // unopened directory do nothing.
            if (!ByteBuffer.AreEqual(handle, ProtocolBase.EmptyHandle))
            {
                SftpPacket request = CreatePacket(4);
                request.WriteBytes(handle);
                // A failing CLOSE throws 1103 from ReceiveResponse.
                SendAndReceive(request, 101, 0, "Close file handle");
            }
        }

        private void OpenDirectory(string path)
        {
            SftpPacket request = CreatePacket(11);
            request.WriteString(path, GetCharset());
            SftpPacket reply = SendAndReceive(request, 102, 0, "Open remote directory");
            // The handle string is kept until CloseDirectory sends it back.
            directoryHandle = reply.ReadBytes();
        }

        private void CloseDirectory()
        {
            CloseHandle(directoryHandle);
            // Reset to the empty marker so a second close sends nothing.
            directoryHandle = ProtocolBase.EmptyHandle;
        }

        private void ReadDirectory()
        {
            // Cleared first, so a failed listing leaves no entries from an earlier one.
            directoryEntries.Clear();
            if (remotePath == null || remotePath.Length == 0)
            {
                throw new SftpException(1106, "You must set RemotePath before attempting to list the directory.");
            }
            // remotePath is sent as it stands, without a canonicalization request.
            OpenDirectory(remotePath);
            bool finished = false;
            try
            {
                // Direction 1 marks the listing like a download, with no local name.
                RaiseStartTransfer(1, "", remotePath);
                do
                {
                    CheckInterrupted();
                    SftpPacket request = CreatePacket(12);
                    request.WriteBytes(directoryHandle);
                    // Allowing status 1 returns the end-of-file STATUS as a reply instead of
                    // throwing; other failure codes still throw.
                    SftpPacket reply = SendAndReceive(request, 104, 1, "Read remote directory");
                    if (PacketReader.TypeOf(reply) == 104)
                    {
                        // A NAME reply holds a count followed by that many entries.
                        int count = reply.ReadInt();
                        for (int index = 0; index < count; index++)
                        {
                            string fileName = reply.ReadString(GetCharset());
                            string longName = fileName;
                            // Up to version 3, each name entry carries a long name after the short
                            // name. Later versions do not, so the short name is used for both.
                            if (NegotiatedVersion <= 3)
                            {
                                longName = reply.ReadString(GetCharset());
                            }
                            RemoteFileAttributes attributes = new RemoteFileAttributes(reply, NegotiatedVersion);
                            // A format is always passed, so entries use FileTimeFormat when set
                            // and "MM/dd/yyyy HH:mm:ss" otherwise.
                            DirectoryEntry entry = new DirectoryEntry(longName, fileName, attributes.IsDir, attributes.Size, FormatFileTime(attributes.ModifyTime, "MM/dd/yyyy HH:mm:ss"));
                            // An empty remoteFile lists everything. Otherwise it acts as a mask
                            // matched against each file name, with casing governed by
                            // ignoreCasing.
                            if (remoteFile == null || remoteFile.Length == 0 || PathMatcher.IsMatch(fileName, remoteFile, ignoreCasing))
                            {
                                AddDirectoryEntry(entry);
                            }
                        }
                    }
                    else if (PacketReader.TypeOf(reply) == 101)
                    {
                        // Always true, so any STATUS reply, including end-of-file (1), ends the
                        // listing.
                        finished = lastStatus != 1 || lastStatus != 0;
                    }
                } while (!finished);
            }
            finally
            {
                // The directory handle is closed even when an interrupt or error ends the listing.
                CloseDirectory();
            }
            // EndTransfer is raised only for a listing that finished without an exception.
            RaiseEndTransfer(1, "", remotePath);
        }

        private RemoteFileHandle OpenRemoteFile(string path, long offset)
        {
            // A null path would throw here before any message, while an empty one gives 1107.
            if (path.Length == 0)
            {
                throw new SftpException(1107, "You must set RemoteFile before attempting a download or upload.");
            }
            string fullPath = path;
            if (!fullPath.StartsWith(GetPathRoot()))
            {
                fullPath = this.CombinePath(remotePath, path);
            }
            RemoteFileAttributes existing = null;
            // Existing attributes are read for downloads, and for uploads only when the target
            // exists. Their size seeds the handle's total, and for action 5 its starting offset
            // too, so a resume appends at the current remote size.
            if (currentAction == 3 || (currentAction == 5 && RemoteFileExists(path)))
            {
                existing = FetchAttributes(path);
            }
            SftpPacket request = CreatePacket(3);
            request.WriteString(fullPath, GetCharset());
            int flags = 0;
            int access;
            // Open flags differ by version. Up to version 4 they are pflags, where 1 is read, 2
            // write, 8 create, 16 truncate and 32 exclusive. From version 5 on, an access mask is
            // written first, followed by a disposition value. Action 4 with offset 0 creates the
            // file and either truncates or fails if it exists, depending on overwrite.
            switch (currentAction)
            {
                case 3:
                    // From version 5 a fixed access mask precedes the flags; version 4 and below
                    // send flags only.
                    if (NegotiatedVersion >= 5)
                    {
                        request.WriteInt(129);
                    }
                    flags = NegotiatedVersion <= 4 ? 1 : 2;
                    break;
                // Action 12 opens with the same flag values as a download.
                case 12:
                    if (NegotiatedVersion >= 5)
                    {
                        access = 258;
                        request.WriteInt(access);
                    }
                    flags = NegotiatedVersion <= 4 ? 1 : 2;
                    break;
                case 4:
                    if (NegotiatedVersion >= 5)
                    {
                        access = 258;
                        // An offset above 0 adds 4 to the access mask.
                        if (offset > 0L)
                        {
                            access |= 4;
                        }
                        request.WriteInt(access);
                    }
                    if (NegotiatedVersion <= 4)
                    {
                        flags = 2;
                        // At offset 0 without overwrite this gives 2 | 8 | 32 = 42, and with
                        // overwrite 2 | 8 | 16 = 26. A larger offset sends just 2, so the file is
                        // neither created nor truncated.
                        if (offset == 0L)
                        {
                            flags |= 8;
                            if (overwrite)
                            {
                                flags |= 16;
                            }
                            else
                            {
                                flags |= 32;
                            }
                        }
                    }
                    else
                    {
                        // From version 5 the word sent is 1 with overwrite and 0 without.
                        flags = overwrite ? 1 : 0;
                    }
                    break;
                case 5:
                    if (NegotiatedVersion >= 5)
                    {
                        request.WriteInt(262);
                    }
                    // A resume uses fixed values that differ between version 4 and below and
                    // version 5 and above.
                    flags = NegotiatedVersion <= 4 ? 14 : 11;
                    break;
            }
            // ASCII mode sets the text flag, which moved between protocol versions: 64 in version
            // 4 and 32 in version 5 and later.
            if (this.transferMode == 1 && NegotiatedVersion >= 4)
            {
                // For example, an ASCII download under version 4 sends 1 | 64 = 65.
                if (NegotiatedVersion == 4)
                {
                    flags |= 64;
                }
                else
                {
                    flags |= 32;
                }
            }
            // Written after the access mask when there is one.
            request.WriteInt(flags);
            // Every open carries an attribute block with the permissions bit set and a value of 0.
            RemoteFileAttributes attributes = new RemoteFileAttributes();
            attributes.SetFlags(1);
            attributes.SetPermissions(0);
            attributes.Write(request, NegotiatedVersion);
            SftpPacket reply = SendAndReceive(request, 102, 0, "Open remote file");
            // The handle keeps the unresolved path as its remote name, which events report.
            RemoteFileHandle handle = new RemoteFileHandle(path, reply.ReadBytes());
            if (currentAction == 5 && existing != null)
            {
                // A resume starts at the remote size and ignores offset, so a 5000-byte remote
                // file continues at byte 5000.
                handle.SetOffset(existing.Size);
            }
            else
            {
                handle.SetOffset(offset);
            }
            if (existing != null)
            {
                // Seeds the total used for percent; upload setup may replace it with the local
                // file size.
                handle.SetSize(existing.Size);
            }
            return handle;
        }

        private void CloseFileHandle(byte[] handle)
        {
            CloseHandle(handle);
        }

        /// <summary>
        /// Drains the queue in (remote, local) pairs until simultaneousTransferLimit handles are
        /// open. A pair that fails to open is reported as an error event and skipped, so one bad
        /// file does not stop the batch.
        /// </summary>
        private void StartPendingTransfers(ObjectList transfers)
        {
            lock (syncRoot)
            {
                // An odd leftover single entry is never taken, since a pair needs two entries.
                while (pendingCommands.Count >= 2 && transfers.Count < this.simultaneousTransferLimit)
                {
                    if (!IsConnected())
                    {
                        // Throws out of the loop, so every remaining pair stays queued.
                        throw new SftpException(32000, "Connection closed unexpectedly.");
                    }
                    string remoteName = (string)pendingCommands[0];
                    string localName = (string)pendingCommands[1];
                    // Both entries are removed before the open is tried, so a failing pair is not
                    // tried again.
                    pendingCommands.RemoveAt(0);
                    pendingCommands.RemoveAt(0);
                    try
                    {
                        RemoteFileHandle handle = null;
                        // Any action other than 3 opens the pair as an upload.
                        if (currentAction == 3)
                        {
                            handle = OpenRemoteFile(remoteName, 0L);
                            try
                            {
                                handle.OpenTarget(localName, overwrite);
                            }
                            catch (SftpException)
                            {
                                // The remote file is closed again when the local one cannot be
                                // written.
                                CloseFileHandle(handle.GetHandle());
                                throw;
                            }
                            RaiseStartTransfer(1, handle.GetLocalName(), handle.GetRemoteName());
                        }
                        else
                        {
                            // For uploads the local stream is opened before the remote file and
                            // closed again if the remote open fails, so no local handle leaks.
                            long[] fileSize = new long[1];
                            IFileStream source = null;
                            try
                            {
                                // The local size is returned through fileSize and becomes the
                                // transfer's total.
                                source = RemoteFileHandle.OpenSource(localName, fileSize, 0L);
                                handle = OpenRemoteFile(remoteName, 0L);
                                // The stream opened here belongs to the handle, so the true flag
                                // lets it be closed with the transfer.
                                handle.SetSource(localName, source, true);
                                handle.SetSize(fileSize[0]);
                                RaiseStartTransfer(0, handle.GetLocalName(), handle.GetRemoteName());
                            }
                            catch (SftpException)
                            {
                                if (source != null)
                                {
                                    try
                                    {
                                        source.Close();
                                    }
                                    catch (System.IO.IOException)
                                    {
                                    }
                                }
                                throw;
                            }
                        }
                        if (handle != null)
                        {
                            transfers.Add(handle);
                        }
                    }
                    catch (SftpException error)
                    {
                        // The error event carries both names and the loop moves on to the next
                        // pair.
                        RaiseErrorWithPaths(error.GetCode(), error.GetMessage(), localName, remoteName);
                    }
                }
            }
        }

        private string ReadLink(string path)
        {
            // Refused with 1103 before any request when the version is below 3.
            if (NegotiatedVersion < 3) throw new SftpException(1103, "Not supported for SFTP version " + NegotiatedVersion);
            SftpPacket request = CreatePacket(19);
            // The path is sent as given, without joining it to remotePath.
            request.WriteString(path, GetCharset());
            // A "no such file" status means the link target is missing and is turned into error
            // 1106.
            SftpPacket reply = SendAndReceive(request, 104, 2, "Read link.");
            if (lastStatus == 2)
            {
                throw new SftpException(1106, "Cannot resolve symbol link \"" + path + "\": link target does not exist.");
            }
            // Skips the entry count; only the first name in the reply is returned.
            reply.ReadInt();
            path = reply.ReadString(GetCharset());
            return path;
        }

        private void DoDownload()
        {
            ObjectList transfers = new ObjectList();
            bool throwErrors = false;
            bool singleMode = false;
            RemoteFileHandle handle;
            lock (syncRoot)
            {
                // With queued commands the batch is used and remoteFile, localPath and startByte
                // are ignored; otherwise one file is transferred.
                if (pendingCommands.Count > 0)
                {
                    StartPendingTransfers(transfers);
                }
                else
                {
                    singleMode = true;
                    throwErrors = true;
                    // Single-file mode opens remoteFile at startByte. If setting up the local
                    // target fails, the remote handle is closed before rethrowing. startByte is
                    // reset to 0 so it applies to one transfer only.
                    handle = OpenRemoteFile(remoteFile, startByte);
                    try
                    {
                        if (outputStream != null)
                        {
                            // A caller's stream is used as the target; CloseStreams decides
                            // whether it is closed at the end.
                            handle.SetTarget(outputStream, CloseStreams);
                        }
                        else
                        {
                            handle.OpenTarget(localPath, overwrite);
                        }
                    }
                    catch (SftpException)
                    {
                        try
                        {
                            // Cleanup errors are swallowed so the original setup error is the one
                            // rethrown.
                            handle.Finish();
                            CloseFileHandle(handle.GetHandle());
                        }
                        catch (SftpException)
                        {
                        }
                        throw;
                    }
                    transfers.Add(handle);
                    RaiseStartTransfer(1, handle.GetLocalName(), handle.GetRemoteName());
                    startByte = 0L;
                }
            }
            // Checked between setup and the transfer loop, so a lost connection during setup fails
            // here with 32000.
            if (!IsConnected())
            {
                throw new SftpException(32000, "Connection closed unexpectedly.");
            }
            lock (syncRoot)
            {
                try
                {
                    while (true)
                    {
                        bool anyFinished = false;
                        // Round robin: one READ per open handle per pass, so several downloads
                        // interleave.
                        for (int index = 0; index < transfers.Count; index++)
                        {
                            if (!IsConnected())
                            {
                                throw new SftpException(32000, "Connection closed unexpectedly.");
                            }
                            CheckInterrupted();
                            // Dispatches queued input, such as a channel close, between requests.
                            ProcessPending();
                            handle = (RemoteFileHandle)transfers[index];
                            if (handle.IsFinished())
                            {
                                anyFinished = true;
                                continue;
                            }
                            SftpException failure = null;
                            bool finished = false;
                            try
                            {
                                // Each handle gets one READ request per pass, of up to bufferSize
                                // bytes at its current offset. The offset advances by the bytes
                                // actually received, so short reads are handled.
                                SftpPacket request = CreatePacket(5);
                                request.WriteBytes(handle.GetHandle());
                                request.WriteLong(handle.GetOffset());
                                request.WriteInt(bufferSize);
                                // Status 1 is allowed so end of file returns as a STATUS instead
                                // of throwing.
                                SftpPacket reply = SendAndReceive(request, 103, 1, "Remote remote file");
                                if (PacketReader.TypeOf(reply) == 103)
                                {
                                    byte[] data = reply.ReadBytes();
                                    // For example, an offset of 0 with 32768 bytes received makes
                                    // the next READ start at 32768.
                                    handle.SetOffset(handle.GetOffset() + data.Length);
                                    IFileStream target = handle.GetTarget();
                                    if (target != null)
                                    {
                                        // Conversion needs ASCII mode and two set line endings
                                        // that differ.
                                        if (this.transferMode == 1 && NeedsEolConversion())
                                        {
                                            WriteConvertedEol(target, data, serverEol, localEol);
                                        }
                                        else
                                        {
                                            target.Write(data);
                                        }
                                    }
                                    // Percent is -1 when the size is unknown (0). For example,
                                    // 2500 of 10000 bytes gives 25.
                                    int percent = handle.GetSize() == 0L ? -1 : (int)((double)handle.GetOffset() / (double)handle.GetSize() * 100d);
                                    bool[] cancel = new bool[1];
                                    RaiseTransfer(1, handle.GetLocalName(), handle.GetRemoteName(), handle.GetOffset(), percent, data, cancel);
                                    // An event handler can set cancel[0] to end the transfer
                                    // early; it then ends like a completed one and raises
                                    // EndTransfer.
                                    finished = cancel[0];
                                }
                                else if (PacketReader.TypeOf(reply) == 101)
                                {
                                    // Status 1 finishes the transfer; a STATUS of 0 leaves it open
                                    // for another READ.
                                    finished = lastStatus == 1;
                                }
                            }
                            catch (SftpException error)
                            {
                                failure = error;
                            }
                            catch (System.IO.IOException error)
                            {
                                // Local write failures become error 304 so they follow the same
                                // path as protocol errors.
                                failure = new SftpException(304, "Cannot write LocalFile: " + SftpException.MessageOf(error));
                            }
                            if (finished || failure != null)
                            {
                                anyFinished = true;
                                // Finish is called before the CLOSE so the handle is marked done
                                // even when the close fails.
                                handle.Finish();
                                // After error 201 the remote handle is not closed. A close failure
                                // replaces a null failure; otherwise it is reported separately so
                                // the first error is kept.
                                if (!(failure != null && failure.GetCode() == 201))
                                {
                                    try
                                    {
                                        CloseFileHandle(handle.GetHandle());
                                    }
                                    catch (SftpException closeError)
                                    {
                                        if (failure == null)
                                        {
                                            failure = closeError;
                                        }
                                        else
                                        {
                                            RaiseErrorWithPaths(closeError.GetCode(), "Failed to close remote file: " + closeError.GetMessage(), handle.GetLocalName(), handle.GetRemoteName());
                                        }
                                    }
                                }
                            }
                            if (failure != null)
                            {
                                // The first error of a single-file download is thrown to the
                                // caller; batches turn errors into events.
                                if (throwErrors)
                                {
                                    throw failure;
                                }
                                RaiseErrorWithPaths(failure.GetCode(), failure.GetMessage(), handle.GetLocalName(), handle.GetRemoteName());
                            }
                            else if (finished)
                            {
                                RaiseEndTransfer(1, handle.GetLocalName(), handle.GetRemoteName());
                            }
                        }
                        // Finished handles are removed only after the pass, so indices stay valid
                        // inside the loop.
                        int position = 0;
                        while (anyFinished && position < transfers.Count)
                        {
                            handle = (RemoteFileHandle)transfers[position];
                            if (handle.IsFinished())
                            {
                                transfers.RemoveAt(position);
                            }
                            else
                            {
                                position = position + 1;
                            }
                        }
                        // Only a batch refills from pendingCommands, including commands added
                        // while it runs.
                        if (!singleMode)
                        {
                            ProcessIncoming(0);
                            StartPendingTransfers(transfers);
                        }
                        if (transfers.Count <= 0)
                        {
                            break;
                        }
                        // Errors are thrown only while a single transfer remains. With more open,
                        // they become error events so the others continue.
                        throwErrors = throwErrors && transfers.Count <= 1;
                    }
                }
                finally
                {
                    // Handles still open when the loop exits by exception are finished here,
                    // without sending CLOSE for them.
                    for (int index = 0; index < transfers.Count; index++)
                    {
                        handle = (RemoteFileHandle)transfers[index];
                        if (!handle.IsFinished())
                        {
                            handle.Finish();
                        }
                    }
                }
            }
        }

        private void DoUpload()
        {
            ObjectList transfers = new ObjectList();
            bool throwErrors = false;
            ObjectList pendingWrites = null;
            RemoteFileHandle handle;
            lock (syncRoot)
            {
                // Restarts the timeout clock before setup, which may open files and send requests.
                StartClock();
                if (pendingCommands.Count > 0)
                {
                    StartPendingTransfers(transfers);
                }
                else
                {
                    // Only single-file uploads pipeline writes. pendingWrites holds the ids of
                    // unanswered WRITE requests, and replies are collected only as far as packets
                    // are already queued. Queued uploads wait for each write.
                    pendingWrites = new ObjectList();
                    throwErrors = true;
                    long[] fileSize = new long[1];
                    IFileStream source = null;
                    // A caller-supplied stream takes precedence, in which case no local file is
                    // opened and fileSize stays 0.
                    if (inputStream == null)
                    {
                        source = RemoteFileHandle.OpenSource(localPath, fileSize, startByte);
                    }
                    handle = null;
                    try
                    {
                        // For action 5 OpenRemoteFile replaces startByte with the current remote
                        // size.
                        handle = OpenRemoteFile(remoteFile, startByte);
                    }
                    catch (SftpException)
                    {
                        if (source != null)
                        {
                            try
                            {
                                source.Close();
                            }
                            catch (System.IO.IOException)
                            {
                            }
                        }
                        // When the caller supplied the stream, it is closed on failure only if
                        // CloseStreams is set.
                        if (inputStream != null && CloseStreams)
                        {
                            try
                            {
                                inputStream.Close();
                            }
                            catch (System.IO.IOException)
                            {
                            }
                        }
                        throw;
                    }
                    try
                    {
                        if (inputStream != null)
                        {
                            // The caller's stream has no name, so events report an empty local
                            // name and the total is left as OpenRemoteFile set it.
                            handle.SetSource("", inputStream, CloseStreams);
                        }
                        else
                        {
                            handle.SetSource(localPath, source, true);
                            handle.SetSize(fileSize[0]);
                        }
                    }
                    catch (SftpException)
                    {
                        try
                        {
                            handle.Finish();
                            CloseFileHandle(handle.GetHandle());
                        }
                        catch (SftpException)
                        {
                        }
                        throw;
                    }
                    transfers.Add(handle);
                    RaiseStartTransfer(0, handle.GetLocalName(), handle.GetRemoteName());
                    startByte = 0L;
                }
            }
            if (!IsConnected())
            {
                throw new SftpException(32000, "Connection closed unexpectedly.");
            }
            lock (syncRoot)
            {
                try
                {
                    // Allocated once and reused for every read; its length is bufferSize at the
                    // time the loop starts.
                    byte[] buffer = new byte[bufferSize];
                    while (true)
                    {
                        bool anyFinished = false;
                        for (int index = 0; index < transfers.Count; index++)
                        {
                            if (!IsConnected())
                            {
                                throw new SftpException(32000, "Connection closed unexpectedly.");
                            }
                            CheckInterrupted();
                            ProcessPending();
                            handle = (RemoteFileHandle)transfers[index];
                            if (handle.IsFinished())
                            {
                                anyFinished = true;
                                continue;
                            }
                            if (realTimeUpload && handle.GetDeadline() == null)
                            {
                                // The first pass sets a deadline at the current time advanced by
                                // realTimeUploadAgeLimit through DateValue.Add.
                                handle.SetDeadline(new DateValue().Add(realTimeUploadAgeLimit));
                            }
                            SftpException failure = null;
                            bool finished = false;
                            byte[] sent = null;
                            try
                            {
                                // Reads up to bufferSize bytes from the handle's source.
                                int count = handle.GetSource().Read(buffer, 0, buffer.Length);
                                if (count <= 0)
                                {
                                    // In real-time upload, reaching the end of the local data does
                                    // not finish the transfer until the age limit set after the
                                    // last write has passed, so data appended later is still sent.
                                    if (realTimeUpload && handle.GetDeadline().CompareTo(DateValue.Now()) > 0)
                                    {
                                        // continue skips the finished handling for this handle,
                                        // which stays open for the next pass.
                                        continue;
                                    }
                                    finished = true;
                                }
                                if (!finished)
                                {
                                    SftpPacket request = CreatePacket(6);
                                    request.WriteBytes(handle.GetHandle());
                                    // The write offset is the handle's position, which a resume
                                    // set to the remote size.
                                    request.WriteLong(handle.GetOffset());
                                    if (this.transferMode == 1 && NeedsEolConversion())
                                    {
                                        int originalCount = count;
                                        // Line-ending conversion can change the byte count.
                                        // Outside real-time mode the expected total is adjusted by
                                        // the difference, so percent stays near 100 at the end.
                                        // For example, 10 LF lines turned into CRLF add 10.
                                        sent = ConvertEol(buffer, localEol, serverEol, count);
                                        count = sent.Length;
                                        request.WriteBytes(sent, 0, count);
                                        if (!realTimeUpload)
                                        {
                                            handle.SetSize(handle.GetSize() + (count - originalCount));
                                        }
                                    }
                                    else
                                    {
                                        request.WriteBytes(buffer, 0, count);
                                        // Copied so the event receives bytes that the next read
                                        // into buffer will not overwrite.
                                        sent = new byte[count];
                                        ArrayUtil.Copy(buffer, 0, sent, 0, count);
                                    }
                                    // Cleared before the send so no earlier status is read after
                                    // it.
                                    lastStatus = 0;
                                    if (pendingWrites != null)
                                    {
                                        SendPacket(request);
                                        // requestId holds the id SendPacket just gave this WRITE.
                                        pendingWrites.Add(requestId);
                                        // After more than 200 unanswered writes, ProcessIncoming(0) is called.
                                        // Replies are then consumed in send order, keeping only
                                        // the first error.
                                        if (pendingWrites.Count > 200)
                                        {
                                            ProcessIncoming(0);
                                        }
                                        // Only replies already queued are consumed, so the loop
                                        // keeps sending without waiting for each reply.
                                        while (receivedPackets.Count > 0)
                                        {
                                            try
                                            {
                                                try
                                                {
                                                    // Replies are matched to the oldest outstanding id,
                                                    // so they have to arrive in send order.
                                                    ReceiveResponse(101, 0, (int)pendingWrites[0], "Write remote file");
                                                }
                                                catch (SftpException writeError)
                                                {
                                                    if (failure == null)
                                                    {
                                                        failure = writeError;
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                // The id is removed even when its reply failed, so
                                                // the next reply is matched to the next id.
                                                pendingWrites.RemoveAt(0);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Queued uploads wait for each WRITE's STATUS before
                                        // reading more.
                                        SendAndReceive(request, 101, 0, "Write remote file");
                                    }
                                    // Advances by the bytes actually sent, after any conversion,
                                    // so the remote offset follows the converted data.
                                    handle.SetOffset(handle.GetOffset() + count);
                                    handle.SetTransferred(handle.GetTransferred() + count);
                                    // For example, 8192 of 32768 bytes gives 25; real-time uploads
                                    // always report -1, since the total keeps growing.
                                    int percent = (handle.GetSize() == 0L || realTimeUpload) ? -1 : (int)((double)handle.GetTransferred() / (double)handle.GetSize() * 100d);
                                    bool[] cancel = new bool[1];
                                    RaiseTransfer(0, handle.GetLocalName(), handle.GetRemoteName(), handle.GetTransferred(), percent, sent, cancel);
                                    finished = cancel[0];
                                    if (realTimeUpload)
                                    {
                                        // Each write pushes the deadline forward, so the transfer
                                        // ends only after the source has been idle that long.
                                        handle.SetDeadline(new DateValue().Add(realTimeUploadAgeLimit));
                                    }
                                }
                            }
                            catch (SftpException error)
                            {
                                failure = error;
                            }
                            catch (System.IO.IOException error)
                            {
                                // Local read failures become error 305.
                                failure = new SftpException(305, "Cannot read LocalFile: " + SftpException.MessageOf(error));
                            }
                            if (finished || failure != null)
                            {
                                anyFinished = true;
                                handle.Finish();
                                try
                                {
                                    // Before closing, every outstanding write reply is collected
                                    // so a late write error is not lost and ids stay in step with
                                    // later requests.
                                    while (pendingWrites != null && pendingWrites.Count > 0)
                                    {
                                        try
                                        {
                                            try
                                            {
                                                ReceiveResponse(101, 0, (int)pendingWrites[0], "Write remote file");
                                            }
                                            catch (SftpException writeError)
                                            {
                                                if (failure == null)
                                                {
                                                    failure = writeError;
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            pendingWrites.RemoveAt(0);
                                        }
                                    }
                                    // Set to null so the pipelined writes are not drained again
                                    // later.
                                    pendingWrites = null;
                                    CloseFileHandle(handle.GetHandle());
                                }
                                catch (SftpException closeError)
                                {
                                    // Here a close error replaces any earlier failure, unlike the
                                    // download loop, which keeps the first error.
                                    failure = closeError;
                                }
                            }
                            if (failure != null)
                            {
                                if (throwErrors)
                                {
                                    throw failure;
                                }
                                RaiseErrorWithPaths(failure.GetCode(), failure.GetMessage(), handle.GetLocalName(), handle.GetRemoteName());
                            }
                            else if (finished)
                            {
                                RaiseEndTransfer(0, handle.GetLocalName(), handle.GetRemoteName());
                            }
                        }
                        // Finished handles are removed after the pass, as in the download loop.
                        int position = 0;
                        while (anyFinished && position < transfers.Count)
                        {
                            handle = (RemoteFileHandle)transfers[position];
                            if (handle.IsFinished())
                            {
                                transfers.RemoveAt(position);
                            }
                            else
                            {
                                position = position + 1;
                            }
                        }
                        // pendingWrites is null except in single-file mode, so only queued uploads
                        // refill from the command queue.
                        if (pendingWrites == null)
                        {
                            ProcessIncoming(0);
                            StartPendingTransfers(transfers);
                        }
                        if (transfers.Count <= 0)
                        {
                            break;
                        }
                        throwErrors = throwErrors && transfers.Count <= 1;
                    }
                }
                finally
                {
                    // Handles still open when an exception leaves the loop are finished without a
                    // CLOSE.
                    for (int index = 0; index < transfers.Count; index++)
                    {
                        handle = (RemoteFileHandle)transfers[index];
                        if (!handle.IsFinished())
                        {
                            handle.Finish();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called between packets in transfers and listings. Waits on syncRoot with 0 and throws 301 if
        /// DisconnectSession has set interrupted. It does nothing when checkInterrupt is off.
        /// </summary>
        private void CheckInterrupted()
        {
            if (checkInterrupt)
            {
                lock (syncRoot)
                {
                    MonitorSignal.Wait(syncRoot, 0);
                    // Checked after the wait, so an interrupt set while waiting is seen at once.
                    if (interrupted)
                    {
                        throw new SftpException(301, "Interrupted.");
                    }
                }
            }
        }

        /// <summary>
        /// Canonicalizes a path. A control byte is appended only for flags 2 or 3. A missing path
        /// (status 2) throws 1106. The result always ends with the separator, so callers can append
        /// names.
        /// </summary>
        private string RealPath(string path)
        {
            SftpPacket request = CreatePacket(16);
            request.WriteString(path, GetCharset());
            // Other flag values send no control byte at all.
            if (realPathControlFlag == 2 || realPathControlFlag == 3)
            {
                request.WriteByte((byte)realPathControlFlag);
            }
            // Status 2 is allowed so a missing path can be reported as 1106 instead of a general
            // failure.
            SftpPacket reply = SendAndReceive(request, 104, 2, "Canonicalize path");
            if (lastStatus == 2)
            {
                throw new SftpException(1106, "Cannot resolve path \"" + path + "\": path does not exist.");
            }
            // Skips the entry count and reads the first name; for example, "/home/user" comes back
            // as "/home/user/".
            reply.ReadInt();
            path = reply.ReadString(GetCharset());
            if (!path.EndsWith(PathConstants.Separator))
            {
                path += PathConstants.Separator;
            }
            return path;
        }

        public bool CurrentFileExists()
        {
            return RemoteFileExists(remoteFile);
        }

        /// <summary>
        /// Returns false when not connected. A STAT reply of "no such file" (2) yields false, and
        /// any accepted reply yields true. The 0 sent from version 4 on is the attribute flags
        /// word.
        /// </summary>
        public bool RemoteFileExists(string path)
        {
            if (!IsConnected())
            {
                return false;
            }
            if (!path.StartsWith(GetPathRoot()))
            {
                // Relative names are resolved against remotePath.
                path = this.CombinePath(remotePath, path);
            }
            SftpPacket request = CreatePacket(17);
            request.WriteString(path, GetCharset());
            if (NegotiatedVersion >= 4)
            {
                request.WriteInt(0);
            }
            // Status 2 is allowed; any other failure status, such as permission denied, throws
            // 1103 instead of returning false.
            SftpPacket reply = SendAndReceive(request, 105, 2, "Get file properties");
            if (PacketReader.TypeOf(reply) == 101)
            {
                return lastStatus != 2;
            }
            return PacketReader.TypeOf(reply) == 105;
        }

        public RemoteFileAttributes GetFileProperties()
        {
            if (fileAttributes == null)
            {
                // Action 13 fetches the attributes once; they stay cached until SetRemoteFile
                // clears them or action 12 reads them back.
                this.RunAction(13);
            }
            return fileAttributes;
        }

        public void SetFileProperties(RemoteFileAttributes attributes)
        {
            fileAttributes = attributes;
        }

        /// <summary>
        /// Times are seconds since the Unix epoch. A configured FileTimeFormat wins over
        /// defaultFormat. Without either, past times show the year and others show the time.
        /// </summary>
        private string FormatFileTime(long seconds, string defaultFormat)
        {
            DateValue now = new DateValue();
            // Seconds are added to the epoch, so 86400 gives the first second of 1970-01-02 in
            // UTC.
            DateValue time = new DateValue("19700101000000+00:00").AddSeconds(seconds);
            if (fileTimeFormat.Length > 0)
            {
                return time.Format(fileTimeFormat);
            }
            if (defaultFormat != null && defaultFormat.Length > 0)
            {
                return time.Format(defaultFormat);
            }
            // Without any format, a time from an earlier year shows its year, and one from this
            // year or later shows hours and minutes.
            if (time.GetYear() < now.GetYear())
            {
                return time.Format("MMM dd  yyyy");
            }
            return time.Format("MMM dd HH:mm");
        }

        /// <summary>
        /// Copies data byte by byte, replacing each full occurrence of from with to. A line ending
        /// split across two reads is not matched and is written unchanged.
        /// </summary>
        private static void WriteConvertedEol(IFileStream output, byte[] data, byte[] from, byte[] to)
        {
            int position = 0;
            while (position < data.Length)
            {
                // A match needs the whole of from to fit in the remaining data; the last bytes of
                // a chunk are otherwise copied one by one.
                bool match = position + from.Length <= data.Length;
                if (match)
                {
                    for (int index = 0; index < from.Length; index++)
                    {
                        if (data[position + index] != from[index])
                        {
                            match = false;
                            break;
                        }
                    }
                }
                if (match)
                {
                    // For example, with from as LF and to as CR LF, "a LF b" is written as "a CR
                    // LF b".
                    output.Write(to);
                    position += from.Length;
                }
                else
                {
                    output.Write(data, position, 1);
                    position++;
                }
            }
        }

        /// <summary>
        /// Same replacement into a new array of count + growth bytes. For example, 3 LF endings
        /// turned into CRLF give count + 3.
        /// </summary>
        private static byte[] ConvertEol(byte[] data, byte[] from, byte[] to, int count)
        {
            ByteBuffer output = new ByteBuffer();
            int position = 0;
            int growth = 0;
            while (position < count)
            {
                bool match = position + from.Length <= count;
                if (match)
                {
                    for (int index = 0; index < from.Length; index++)
                    {
                        if (data[position + index] != from[index])
                        {
                            match = false;
                            break;
                        }
                    }
                }
                if (match)
                {
                    for (int index = 0; index < to.Length; index++)
                    {
                        output.Append(to[index]);
                    }
                    // Each match adds the length difference; for example, one-byte endings turned
                    // into two-byte ones add 1 per match.
                    growth += to.Length - from.Length;
                    position += from.Length;
                }
                else
                {
                    output.Append(data[position]);
                    position++;
                }
            }
            // count + growth equals the bytes appended, so the copy takes the whole output.
            byte[] result = new byte[count + growth];
            ArrayUtil.Copy(output.ToArray(), 0, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Conversion applies only when both endings are set and differ.
        /// </summary>
        private bool NeedsEolConversion()
        {
            string local = GetLocalEol();
            string server = GetServerEol();
            // Both values come from Latin-1 conversion, so the comparison is byte for byte.
            return local != null && local.Length > 0 && server != null && server.Length > 0 && !local.Equals(server);
        }

        public override void RaiseConnected(int statusCode, string description)
        {
            if (eventSink != null)
            {
                // Raised only when a TransferEventSink is attached.
                eventSink.FireConnected(statusCode, description);
            }
        }

        /// <summary>
        /// Reassembles SFTP packets from channel data that may split or join packets at any byte.
        /// State 0 collects the 4-byte length prefix, and state 1 collects that many payload bytes.
        /// Each completed packet is queued and waiters on syncRoot are signalled.
        /// </summary>
        protected internal override void ReceiveData(SessionChannel source, SftpPacket data)
        {
            // The queued message holds the count of channel bytes first, and that many bytes
            // follow it.
            int remaining = data.ReadInt();
            while (remaining > 0)
            {
                int chunk;
                if (receiveState == 0)
                {
                    // Takes only as many bytes as the prefix still lacks. If a chunk ends after 2
                    // header bytes, the next call adds the other 2.
                    chunk = System.Math.Min(remaining, 4 - lengthBytesRead);
                    // For example, a 6-byte piece holding a 4-byte prefix of 9 and 2 payload bytes
                    // fills the prefix, moves to state 1 and reads 2 of the 9; the next piece
                    // supplies the other 7.
                    data.ReadBytes(lengthBytes, lengthBytesRead, chunk);
                    lengthBytesRead += chunk;
                    remaining -= chunk;
                    if (lengthBytesRead >= 4)
                    {
                        // The prefix is big-endian, the byte order of SFTP fields.
                        packetLength = CertificateHelper.ReadBigEndianInt(lengthBytes, 0);
                        // A length outside 1..max(262144, bufferSize + 256) is rejected before any
                        // allocation, so a corrupt header cannot force a huge buffer. The length
                        // prefix is reset first so a later read starts a fresh header.
                        if (packetLength < 1 || packetLength > System.Math.Max(MaxPacketLength, bufferSize + 256))
                        {
                            lengthBytesRead = 0;
                            throw new SftpException(1105, "Received invalid packet length from server: " + packetLength + ".");
                        }
                        // The buffer only grows, and it is reused across packets. The packet built
                        // below keeps its own copy of the bytes, so a queued packet is not
                        // overwritten by the next one.
                        if (packetLength > packetBuffer.Length)
                        {
                            packetBuffer = new byte[packetLength];
                        }
                        packetBytesRead = 0;
                        receiveState = 1;
                    }
                }
                else
                {
                    // Never reads past the current packet. The rest of the chunk is left in
                    // remaining and starts the next length prefix.
                    chunk = System.Math.Min(remaining, packetLength - packetBytesRead);
                    data.ReadBytes(packetBuffer, packetBytesRead, chunk);
                    packetBytesRead += chunk;
                    remaining -= chunk;
                    if (packetBytesRead == packetLength)
                    {
                        SftpPacket packet = new SftpPacket(packetBuffer, 0, packetLength);
                        // Moves past the type byte so ReceiveResponse's first ReadInt reads the
                        // request id.
                        packet.ReadByte();
                        receivedPackets.Add(packet);
                        // Both reset here so the next bytes start a new length prefix.
                        lengthBytesRead = 0;
                        receiveState = 0;
                        // Wakes ReceiveResponse, which waits while receivedPackets is empty.
                        MonitorSignal.PulseAll(syncRoot);
                    }
                }
            }
        }

        public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
        {
            if (eventSink != null)
            {
                eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
            }
        }

        protected internal override void HandleChannelClosed(SessionChannel closedChannel)
        {
            base.HandleChannelClosed(closedChannel);
            // Losing the channel ends the connection and raises Disconnected with code 0.
            CloseConnection(false, false);
        }

        public void AddDirectoryEntry(DirectoryEntry entry)
        {
            // Ignored names are dropped before they reach the listing or the DirList event.
            for (int index = 0; index < ignoredEntries.Length; index++)
            {
                // Both sides are lower-cased, so the ignore list matches in any casing.
                if (entry.FileName.ToLower().Equals(ignoredEntries[index].ToLower()))
                {
                    return;
                }
            }
            directoryEntries.Add(entry);
            if (eventSink != null)
            {
                // The entry is stored first, so a handler already sees it in GetDirectoryListing.
                eventSink.FireDirList(entry.LongName, entry.FileName, entry.IsDir, entry.Size, entry.FileTime);
            }
        }

        public override void RaiseDisconnected(int statusCode, string description)
        {
            if (eventSink != null)
            {
                eventSink.FireDisconnected(statusCode, description);
            }
        }

        public void RaiseEndTransfer(int direction, string localFile, string remoteName)
        {
            if (eventSink != null)
            {
                eventSink.FireEndTransfer(direction, localFile, remoteName);
            }
        }

        public override void ReportError(int errorCode, string description)
        {
            // General errors go to the same event as transfer errors, with empty file names.
            RaiseErrorWithPaths(errorCode, description, "", "");
        }

        public void RaiseErrorWithPaths(int errorCode, string description, string localFile, string remoteName)
        {
            if (eventSink != null)
            {
                eventSink.FireError(errorCode, description, localFile, remoteName);
            }
        }

        public void RaiseStartTransfer(int direction, string localFile, string remoteName)
        {
            if (eventSink != null)
            {
                eventSink.FireStartTransfer(direction, localFile, remoteName);
            }
        }

        public void RaiseTransfer(int direction, string localFile, string remoteName, long bytesTransferred, int percentDone, byte[] text, bool[] cancel)
        {
            if (eventSink != null)
            {
                eventSink.FireTransfer(direction, localFile, remoteName, bytesTransferred, percentDone, text, cancel);
            }
        }

        /// <summary>
        /// Indexed by status code for replies under version 3 and below, which carry no message
        /// text.
        /// </summary>
        private static string[] StatusMessages = new string[] { "OK", "end of file reached", "no such file", "permission denied", "general failure", "bad message", "no connection", "connection lost", "unsupported" };
    }
}

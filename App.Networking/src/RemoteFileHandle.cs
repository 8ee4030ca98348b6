using System;
using System.IO;

namespace App.Networking
{
    /// <summary>
    /// One open remote file in a transfer: its handle, its local side, the current remote offset,
    /// the bytes moved, the expected size and, for real-time uploads, the time to give up waiting
    /// for more local data.
    /// </summary>
    internal class RemoteFileHandle
    {
        private readonly string remoteName;
        private readonly byte[] handle;
        private string localName = "";
        private IFileStream target;
        private IFileStream source;
        private bool closeWhenDone = true;
        private long offset;
        private long transferred;
        private long size;
        private bool finished;
        private DateValue deadline;

        public RemoteFileHandle(string remotePath, byte[] handle)
        {
            remoteName = remotePath;
            this.handle = handle;
        }

        internal byte[] GetHandle()
        {
            return handle;
        }

        /// <summary>
        /// Opens the local file a download writes to: appended to when the download starts past
        /// the beginning, else created, which is refused for an existing file unless overwrite.
        /// </summary>
        internal void OpenTarget(string localFile, bool overwrite)
        {
            if (!overwrite && offset == 0 && File.Exists(localFile))
            {
                throw new SftpException(304, "Cannot write LocalFile: \"" + localFile + "\" already exists.");
            }
            try
            {
                target = new FileWriter(localFile, offset > 0);
            }
            catch (Exception error)
            {
                throw new SftpException(304, "Cannot write LocalFile: " + SftpException.MessageOf(error));
            }
            localName = localFile;
            closeWhenDone = true;
        }

        internal void SetTarget(IFileStream stream, bool closeWhenDone)
        {
            target = stream;
            this.closeWhenDone = closeWhenDone;
        }

        internal void SetSource(string localFile, IFileStream stream, bool closeWhenDone)
        {
            localName = localFile;
            source = stream;
            this.closeWhenDone = closeWhenDone;
        }

        internal IFileStream GetTarget()
        {
            return target;
        }

        internal IFileStream GetSource()
        {
            return source;
        }

        internal string GetLocalName()
        {
            return localName;
        }

        internal string GetRemoteName()
        {
            return remoteName;
        }

        internal long GetOffset()
        {
            return offset;
        }

        internal void SetOffset(long value)
        {
            offset = value;
        }

        internal long GetTransferred()
        {
            return transferred;
        }

        internal void SetTransferred(long value)
        {
            transferred = value;
        }

        internal long GetSize()
        {
            return size;
        }

        internal void SetSize(long value)
        {
            size = value;
        }

        internal bool IsFinished()
        {
            return finished;
        }

        /// <summary>
        /// Marks the transfer finished and closes its local stream unless the caller keeps it.
        /// </summary>
        internal void Finish()
        {
            finished = true;
            if (!closeWhenDone) return;
            try
            {
                if (target != null) target.Close();
                if (source != null) source.Close();
            }
            catch (IOException error)
            {
                throw new SftpException(304, "Cannot write LocalFile: " + SftpException.MessageOf(error));
            }
        }

        internal DateValue GetDeadline()
        {
            return deadline;
        }

        internal void SetDeadline(DateValue value)
        {
            deadline = value;
        }

        /// <summary>
        /// Opens a local file for an upload at offset, sharing it with writers so that a growing
        /// file can be sent; size[0] receives its length.
        /// </summary>
        internal static IFileStream OpenSource(string localFile, long[] size, long offset)
        {
            try
            {
                IFileStream stream = new IFileStream();
                stream.Stream = CertificateSelector.FileOpener.Open(localFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                size[0] = stream.Stream.Length;
                stream.Stream.Seek(offset, SeekOrigin.Begin);
                return stream;
            }
            catch (Exception error)
            {
                throw new SftpException(305, "Cannot read LocalFile: " + SftpException.MessageOf(error));
            }
        }
    }
}

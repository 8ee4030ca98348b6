namespace ObdaLor.Tests.Networking
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using App.Networking;
    using NUnit.Framework;

    /// <summary>
    /// SftpSession against temporary folders through the SSH transport stand-in (sftp-server over
    /// pipes). The "remote" folder and the local one live side by side.
    /// </summary>
    [TestFixture]
    public class SftpSessionTest
    {
        private string folder;
        private string remote;
        private string local;
        private Recorder events;
        private SftpSession session;

        [SetUp]
        public void SetUp()
        {
            folder = Path.Combine(Path.GetTempPath(), "sftp-test-" + Guid.NewGuid().ToString("N"));
            // The trailing "/" lets tests write remote + name, and matches the form
            // GetCurrentDirectory returns (remote + "sub/").
            remote = Path.Combine(folder, "remote") + "/";
            local = Path.Combine(folder, "local");
            Directory.CreateDirectory(remote);
            Directory.CreateDirectory(local);
            events = new Recorder();
            session = new SftpSession(events, null);
            Setting("Timeout=10");
            // Tests then name remote files relative to this folder.
            session.ChangeDirectory(remote);
        }

        [TearDown]
        public void TearDown()
        {
            // The session is closed first, then the whole temporary tree is removed.
            session.CloseConnection(false, false);
            Directory.Delete(folder, true);
        }

        private string Setting(string text)
        {
            return session.ReadSessionSetting(new SettingsReader(text));
        }

        private static byte[] Content(int size)
        {
            byte[] data = new byte[size];
            // Seeding with the size makes the bytes repeat from run to run, and different sizes
            // give different content.
            new Random(size).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Gives the code of the SftpException the action must throw. No exception, or another
        /// type, fails the test.
        /// </summary>
        private static int ErrorOf(TestDelegate action)
        {
            return Assert.Throws<SftpException>(action).GetCode();
        }

        private string Local(string name, byte[] data)
        {
            string path = Path.Combine(local, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        private void Upload(string localPath, string remoteName)
        {
            session.SetLocalPath(localPath);
            session.SetRemoteFile(remoteName);
            session.UploadFile();
        }

        private void Download(string remoteName, string localPath)
        {
            session.SetRemoteFile(remoteName);
            session.SetLocalPath(localPath);
            session.DownloadFile();
        }

        [Test]
        public void Connect_OpensTheSessionAndReportsIt()
        {
            session.Connect();

            Assert.That(events.Lines, Has.Member("connected 0"));
            Assert.That(session.IsConnected(), Is.True);
        }

        [Test]
        public void ListDirectory_ReportsEntriesMatchingTheMask()
        {
            File.WriteAllText(remote + "a.txt", "12345");
            File.WriteAllText(remote + "b.log", "x");
            Directory.CreateDirectory(remote + "sub");

            session.ListDirectory();
            Assert.That(events.Lines, Has.Member("dir a.txt False 5"));
            Assert.That(events.Lines, Has.Some.StartsWith("dir sub True"));
            // Five entries: the three made above plus "." and "..", which the ignore test has to
            // name explicitly.
            Assert.That(session.GetDirectoryListing().Count, Is.EqualTo(5));

            // "*.TXT" still matches "a.txt", so the mask ignores case.
            session.SetRemoteFile("*.TXT");
            session.ListDirectory();
            Assert.That(session.GetDirectoryListing().Cast<DirectoryEntry>().Select(entry => entry.FileName), Is.EqualTo(new[] { "a.txt" }));
        }

        [Test]
        public void ListDirectory_LeavesOutIgnoredEntriesInAnyCasing()
        {
            File.WriteAllText(remote + "Thumbs.db", "");
            File.WriteAllText(remote + "keep.txt", "");
            // Comma-separated names. "." and ".." are listed too, so only keep.txt is left.
            Setting("IgnoreEntries=Thumbs.db,.,..");

            session.ListDirectory();

            Assert.That(session.GetDirectoryListing().Cast<DirectoryEntry>().Select(entry => entry.FileName), Is.EqualTo(new[] { "keep.txt" }));
        }

        [Test]
        public void UploadFile_ReplacesAnExistingRemoteFile()
        {
            File.WriteAllText(remote + "up.bin", "older and longer content than this");
            byte[] data = Content(300 * 1024);
            session.SetOverwriteExisting(true);

            Upload(Local("up.bin", data), "up.bin");

            Assert.That(File.ReadAllBytes(remote + "up.bin"), Is.EqualTo(data));
            // Direction 0 is an upload. The download test sees 1.
            Assert.That(events.Lines.First(line => line.StartsWith("start")), Is.EqualTo("start 0 up.bin"));
            Assert.That(events.Lines.Last(), Is.EqualTo("end 0 up.bin"));
        }

        [Test]
        public void UploadFile_IsRefusedOverAnExistingFileWithoutOverwrite()
        {
            File.WriteAllText(remote + "up.bin", "keep");

            // Without overwrite the upload fails with 1103 and the remote file keeps its content.
            Assert.That(ErrorOf(() => Upload(Local("up.bin", Content(10)), "up.bin")), Is.EqualTo(1103));
            Assert.That(File.ReadAllText(remote + "up.bin"), Is.EqualTo("keep"));
        }

        [Test]
        public void ResumeUpload_ContinuesAPartialRemoteFile()
        {
            byte[] data = Content(100000);
            // The remote file holds the first 40000 bytes. Starting there, the remaining 60000
            // complete it.
            File.WriteAllBytes(remote + "part.bin", data.Take(40000).ToArray());
            session.SetStartByte(40000);

            session.SetLocalPath(Local("part.bin", data));
            session.SetRemoteFile("part.bin");
            session.ResumeUpload();

            Assert.That(File.ReadAllBytes(remote + "part.bin"), Is.EqualTo(data));
        }

        [Test]
        public void ResumeUpload_StopsAtItsNextStepWhenInterrupted()
        {
            session.SetLocalPath(Local("big.bin", Content(200000)));
            session.SetRemoteFile("big.bin");
            // Runs inside the transfer callback, so the disconnect arrives while the upload is
            // mid-way.
            events.OnTransfer = cancel => session.DisconnectSession();

            // The upload stops with 301, yet the session still reports itself connected.
            Assert.That(ErrorOf(() => session.ResumeUpload()), Is.EqualTo(301));
            Assert.That(session.IsConnected(), Is.True);
        }

        [Test]
        public void DownloadFile_CopiesTheRemoteFile()
        {
            byte[] data = Content(300 * 1024);
            File.WriteAllBytes(remote + "down.bin", data);
            string target = Path.Combine(local, "down.bin");

            Download("down.bin", target);

            Assert.That(File.ReadAllBytes(target), Is.EqualTo(data));
            // 300 * 1024 = 307200 bytes, direction 1, reported at 100 percent.
            Assert.That(events.Lines, Has.Member("transfer 1 307200 100"));
        }

        [Test]
        public void DownloadFile_FromStartByteAppendsTheRest()
        {
            byte[] data = Content(50000);
            File.WriteAllBytes(remote + "down.bin", data);
            // The local file holds the first 20000 bytes, so the download adds the other 30000.
            string target = Local("down.bin", data.Take(20000).ToArray());
            session.SetStartByte(20000);

            Download("down.bin", target);

            Assert.That(File.ReadAllBytes(target), Is.EqualTo(data));
        }

        [Test]
        public void DownloadFile_IsRefusedOverAnExistingLocalFileWithoutOverwrite()
        {
            File.WriteAllText(remote + "down.txt", "new");
            string target = Local("down.txt", Encoding.ASCII.GetBytes("old"));

            Assert.That(ErrorOf(() => Download("down.txt", target)), Is.EqualTo(304));
            Assert.That(File.ReadAllText(target), Is.EqualTo("old"));
        }

        [Test]
        public void DownloadFile_OfAMissingRemoteFileFailsWithNoSuchFile()
        {
            SftpException error = Assert.Throws<SftpException>(() => Download("missing.txt", Path.Combine(local, "missing.txt")));

            Assert.That(error.GetCode(), Is.EqualTo(1103));
            // Code 1103 is shared with the refused upload and the failed delete. Only the message
            // text marks this case.
            Assert.That(error.GetMessage(), Does.Contain("[2]"));
        }

        [Test]
        public void Transfers_UseTheStreamsSetForThem()
        {
            IFileStream source = new IFileStream();
            source.Stream = new MemoryStream(Encoding.ASCII.GetBytes("from a stream"));
            // The stream takes the place of a local path. The download below reuses "stream.txt"
            // as its remote file.
            session.SetUploadStream(source);
            session.SetRemoteFile("stream.txt");
            session.UploadFile();
            Assert.That(File.ReadAllText(remote + "stream.txt"), Is.EqualTo("from a stream"));

            MemoryStream received = new MemoryStream();
            IFileStream target = new IFileStream();
            target.Stream = received;
            session.SetDownloadStream(target);
            session.DownloadFile();
            Assert.That(Encoding.ASCII.GetString(received.ToArray()), Is.EqualTo("from a stream"));
        }

        [Test]
        public void AsciiMode_ConvertsLineEndingsBothWays()
        {
            // With TransferMode=1, CRLF becomes LF going up and LF becomes CRLF coming back.
            Setting("TransferMode=1");

            Upload(Local("text.txt", Encoding.ASCII.GetBytes("one\r\ntwo\r\n")), "text.txt");
            Assert.That(File.ReadAllText(remote + "text.txt"), Is.EqualTo("one\ntwo\n"));

            string back = Path.Combine(local, "back.txt");
            Download("text.txt", back);
            Assert.That(File.ReadAllText(back), Is.EqualTo("one\r\ntwo\r\n"));
        }

        [Test]
        public void QueuedUpload_ReportsAMissingLocalFileAndSendsTheOthers()
        {
            // Each call queues a local path with its remote name, and one UploadFile sends them
            // all.
            session.AddPendingCommand(Local("one.txt", Encoding.ASCII.GetBytes("1")), "one.txt");
            session.AddPendingCommand(Path.Combine(local, "absent.txt"), "absent.txt");
            session.AddPendingCommand(Local("two.txt", Encoding.ASCII.GetBytes("2")), "two.txt");

            session.UploadFile();

            Assert.That(File.ReadAllText(remote + "one.txt") + File.ReadAllText(remote + "two.txt"), Is.EqualTo("12"));
            // The missing file is reported through the error event as 305. It does not stop
            // one.txt and two.txt.
            Assert.That(events.Lines, Has.Member("error 305 absent.txt"));
        }

        [Test]
        public void SecondAction_WhileOneRuns_IsRefusedWith143()
        {
            List<int> codes = new List<int>();
            // Every listing attempted during the upload must fail with 143.
            events.OnTransfer = cancel => codes.Add(ErrorOf(() => session.ListDirectory()));
            byte[] data = Content(100000);

            Upload(Local("busy.bin", data), "busy.bin");

            // Not.Empty proves the callback ran at least once. The file check shows the refusals
            // left the upload intact.
            Assert.That(codes, Is.Not.Empty.And.All.EqualTo(143));
            Assert.That(File.ReadAllBytes(remote + "busy.bin"), Is.EqualTo(data));
        }

        [Test]
        public void RenameFile_GivesTheRemoteFileItsNewName()
        {
            File.WriteAllText(remote + "old.txt", "x");
            session.SetRemoteFile("old.txt");

            session.RenameFile("new.txt");

            Assert.That(File.Exists(remote + "old.txt"), Is.False);
            Assert.That(File.ReadAllText(remote + "new.txt"), Is.EqualTo("x"));
        }

        [Test]
        public void DeleteFile_RemovesTheRemoteFile()
        {
            File.WriteAllText(remote + "gone.txt", "x");

            session.DeleteFile("gone.txt");

            Assert.That(File.Exists(remote + "gone.txt"), Is.False);
            // A second delete failing with 1103 confirms the server no longer has the file.
            Assert.That(ErrorOf(() => session.DeleteFile("gone.txt")), Is.EqualTo(1103));
        }

        [Test]
        public void CreateDirectory_MakesEachMissingLevel_RemoveDirectoryRemovesTheLast()
        {
            // One call creates both levels. RemoveDirectory removes only the last one.
            session.CreateDirectory("a/b");
            Assert.That(Directory.Exists(remote + "a/b"), Is.True);

            session.RemoveDirectory("a/b");
            Assert.That(Directory.Exists(remote + "a/b"), Is.False);
            Assert.That(Directory.Exists(remote + "a"), Is.True);
        }

        [Test]
        public void ChangeDirectory_ResolvesAgainstTheCurrentFolder()
        {
            Directory.CreateDirectory(remote + "sub");
            session.OpenSession();

            session.ChangeDirectory("sub");

            Assert.That(session.GetCurrentDirectory(), Is.EqualTo(remote + "sub/"));
            // A path with a missing level fails with 1106, the same code as a missing ReadLink
            // path.
            Assert.That(ErrorOf(() => session.ChangeDirectory("nowhere/deeper")), Is.EqualTo(1106));
        }

        [Test]
        public void RemoteFileExists_TellsPresentFromMissing()
        {
            File.WriteAllText(remote + "here.txt", "");
            session.OpenSession();

            Assert.That(session.RemoteFileExists("here.txt"), Is.True);
            Assert.That(session.RemoteFileExists("not-here.txt"), Is.False);
        }

        [Test]
        public void FileProperties_AreReadAndWrittenBack()
        {
            File.WriteAllText(remote + "props.txt", "123");
            session.SetRemoteFile("props.txt");

            RemoteFileAttributes attributes = session.GetFileProperties();
            Assert.That(attributes.Size, Is.EqualTo(3));
            Assert.That(attributes.IsDir, Is.False);

            // 1000000000 seconds after the Unix epoch is 2001-09-09 01:46:40 UTC, the time
            // asserted below.
            attributes.ModifyTime = 1000000000;
            session.SetFileProperties(attributes);
            session.UpdateFileProperties();
            Assert.That(File.GetLastWriteTimeUtc(remote + "props.txt"), Is.EqualTo(new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc)));
        }

        [Test]
        public void ReadLink_GivesTheTarget_AndAMissingPathFailsWith1106()
        {
            File.WriteAllText(remote + "target.txt", "");
            // Needs the ln tool. The link stores the relative target "target.txt".
            System.Diagnostics.Process.Start("ln", "-s target.txt " + remote + "link").WaitForExit(5000);
            session.OpenSession();

            // The link's stored text comes back as is, not resolved to a full path.
            Assert.That(Setting("ReadLink=" + remote + "link"), Is.EqualTo("target.txt"));
            Assert.That(ErrorOf(() => Setting("ReadLink=" + remote + "missing")), Is.EqualTo(1106));
        }

        [Test]
        public void Settings_AreReadAndWritten()
        {
            Setting("TransferMode=1");
            Setting("IgnoreEntries= a , b ,,");
            Setting("MaxFileData=200000");

            Assert.That(Setting("TransferMode"), Is.EqualTo("1"));
            // Items are trimmed and empty ones dropped.
            Assert.That(Setting("IgnoreEntries"), Is.EqualTo("a,b"));
            // 200000 reads back as 131072 (128 * 1024), so larger values are capped.
            Assert.That(Setting("MaxFileData"), Is.EqualTo("131072"));
            // Both an unsupported value and an unknown name give 202.
            Assert.That(ErrorOf(() => Setting("TransferMode=2")), Is.EqualTo(202));
            Assert.That(ErrorOf(() => Setting("NoSuchSetting")), Is.EqualTo(202));
        }

        [Test]
        public void Diagnostics_LogPacketsAndSendRawPackets()
        {
            Setting("LogPackets=true");
            session.OpenSession();
            // With LogPackets on, each outgoing packet is reported through the connection-status
            // event, and opening sends REALPATH.
            Assert.That(events.Lines, Has.Member("status [SFTP] Outgoing packet type (16)SSH_FXP_REALPATH"));

            string path = BitConverter.ToString(Encoding.ASCII.GetBytes(remote)).Replace("-", "");
            // Hex text: one type byte, a four-byte request id of zero, a four-byte path length,
            // then the path. Only the reply's first byte is checked.
            string reply = Setting("SendSFTPPacket=11" + "00000000" + remote.Length.ToString("X8") + path);
            Assert.That(reply, Does.StartWith("69"));
        }

        /// <summary>
        /// Turns each event into a short line holding just the fields the tests compare.
        /// </summary>
        private sealed class Recorder : TransferEventSink
        {
            public readonly List<string> Lines = new List<string>();
            public Action<bool[]> OnTransfer;

            public void FireConnected(int statusCode, string description)
            {
                Lines.Add("connected " + statusCode);
            }

            public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
            {
                Lines.Add("status " + description);
            }

            public void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime)
            {
                Lines.Add("dir " + fileName + " " + isDir + " " + fileSize);
            }

            public void FireDisconnected(int statusCode, string description)
            {
                Lines.Add("disconnected " + statusCode);
            }

            public void FireEndTransfer(int direction, string localFile, string remoteFile)
            {
                Lines.Add("end " + direction + " " + remoteFile);
            }

            public void FireError(int errorCode, string description, string localFile, string remoteFile)
            {
                Lines.Add("error " + errorCode + " " + remoteFile);
            }

            public void FireStartTransfer(int direction, string localFile, string remoteFile)
            {
                Lines.Add("start " + direction + " " + remoteFile);
            }

            public void FireTransfer(int direction, string localFile, string remoteFile, long bytesTransferred, int percentDone, byte[] text, bool[] cancel)
            {
                Lines.Add("transfer " + direction + " " + bytesTransferred + " " + percentDone);
                // Called after the line is recorded, with the session's own cancel array.
                if (OnTransfer != null) OnTransfer(cancel);
            }
        }
    }
}

/*
 * Runs a demonstration in two stages. First it writes 300 KiB of random bytes to a local file. It
 * then drives an SftpSession, with its directory changed to the remote subfolder, through list,
 * upload, list, download, a byte-for-byte check, rename and delete, and this class prints each
 * session event. The session is disconnected whether that stage succeeds or throws, and an
 * SftpException ends the program with exit code 1 before the second stage. Then a
 * ConnectionManager listens on the loopback address for the given number of seconds, printing what
 * clients report, and is stopped.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using App.Networking;

namespace AppNetworking.Example
{
    /// <summary>
    /// Owns an SftpSession as a component would and prints its events while it lists a folder,
    /// uploads a file, downloads it back, renames and deletes it. Then a ConnectionManager
    /// listens on 127.0.0.1 and prints what each connected client sends.
    /// Arguments: [folder [port [seconds]]].
    /// </summary>
    internal sealed class Program : TransferEventSink
    {
        private static int Main(string[] args)
        {
            // With no arguments the folder is sftp-example in the temp directory; GetFullPath
            // makes a relative argument absolute against the current directory.
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "sftp-example"));
            // Port 0 asks ConnectionManager.Start for any free port; int.Parse throws on text that
            // is not a number, before anything is written.
            int port = args.Length > 1 ? int.Parse(args[1]) : 0;
            int seconds = args.Length > 2 ? int.Parse(args[2]) : 20;
            string remote = Path.Combine(folder, "remote");
            string local = Path.Combine(folder, "upload.bin");
            string back = Path.Combine(folder, "download.bin");
            // CreateDirectory also creates the parent folder and does nothing for folders that
            // exist; files left by an earlier run stay in place.
            Directory.CreateDirectory(remote);
            // The random content is kept in memory so the downloaded copy can be compared with it.
            byte[] content = new byte[300 * 1024];
            new Random().NextBytes(content);
            File.WriteAllBytes(local, content);

            // This instance serves only as the TransferEventSink, since Main itself is static.
            SftpSession session = new SftpSession(new Program(), null);
            try
            {
                session.ChangeDirectory(remote);
                Console.WriteLine("-- list " + remote);
                session.ListDirectory();
                Console.WriteLine("-- upload " + local);
                session.SetLocalPath(local);
                session.SetRemoteFile("example.bin");
                session.UploadFile();
                Console.WriteLine("-- list");
                session.SetRemoteFile("");
                session.ListDirectory();
                Console.WriteLine("-- download to " + back);
                session.SetRemoteFile("example.bin");
                session.SetLocalPath(back);
                // Set before the download: download.bin may already exist from an earlier run,
                // because the folder is never cleaned.
                session.SetOverwriteExisting(true);
                session.DownloadFile();
                // SequenceEqual compares the length and every byte of the downloaded file with the
                // content kept in memory.
                Console.WriteLine("downloaded file " + (File.ReadAllBytes(back).SequenceEqual(content) ? "matches" : "DIFFERS FROM") + " the uploaded one");
                Console.WriteLine("-- rename example.bin to renamed.bin");
                // No old name is passed here; the remote file last set is example.bin.
                session.RenameFile("renamed.bin");
                session.SetRemoteFile("");
                session.ListDirectory();
                Console.WriteLine("-- delete renamed.bin");
                session.DeleteFile("renamed.bin");
                session.ListDirectory();
            }
            catch (SftpException error)
            {
                // The finally block still disconnects the session before exit code 1 is returned.
                Console.WriteLine("failed: [" + error.GetCode() + "] " + error.GetMessage());
                return 1;
            }
            finally
            {
                session.DisconnectSession();
            }

            ConnectionManager manager = new ConnectionManager();
            // Each line names the client by the numeric id the manager gave it when it was
            // accepted.
            manager.ConnectionStatus += (id, code, text) => Console.WriteLine("client " + id + ": " + text);
            // Each received piece is decoded as UTF-8, and TrimEnd removes its trailing line
            // ending; the eol flag is not used.
            manager.DataIn += (id, data, eol) => Console.WriteLine("client " + id + " sent: " + Encoding.UTF8.GetString(data).TrimEnd());
            manager.Message += (id, code, text) => Console.WriteLine("client " + id + ": " + text);
            manager.Error += (id, code, text) => Console.WriteLine("client " + id + " error " + code + ": " + text);
            manager.Disconnected += id => Console.WriteLine("client " + id + " disconnected");
            // Start returns the bound port, which replaces 0 with the port the system chose.
            port = manager.Start("127.0.0.1", port);
            Console.WriteLine("-- listening on 127.0.0.1:" + port + " for " + seconds + " s (connect with nc or telnet)");
            // Accepting runs on a background thread, so Main only has to sleep while clients are
            // served.
            Thread.Sleep(seconds * 1000);
            // Stop closes the listener and every open connection without raising Disconnected for
            // them.
            manager.Stop();
            return 0;
        }

        public void FireConnected(int statusCode, string description)
        {
            Console.WriteLine("Connected: " + description);
        }

        public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
        {
            Console.WriteLine(connectionEvent + ": " + description);
        }

        public void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime)
        {
            Console.WriteLine("  " + dirEntry);
        }

        public void FireDisconnected(int statusCode, string description)
        {
            Console.WriteLine("Disconnected: " + description);
        }

        public void FireEndTransfer(int direction, string localFile, string remoteFile)
        {
            // Direction 0 is printed as up, and any other value as down.
            Console.WriteLine("EndTransfer " + (direction == 0 ? "up " : "down ") + remoteFile);
        }

        public void FireError(int errorCode, string description, string localFile, string remoteFile)
        {
            Console.WriteLine("Error " + errorCode + ": " + description);
        }

        public void FireStartTransfer(int direction, string localFile, string remoteFile)
        {
            Console.WriteLine("StartTransfer " + (direction == 0 ? "up " : "down ") + remoteFile);
        }

        public void FireTransfer(int direction, string localFile, string remoteFile, long bytesTransferred, int percentDone, byte[] text, bool[] cancel)
        {
            // Called for each progress step; the text and cancel arguments are ignored.
            Console.WriteLine("  Transfer " + bytesTransferred + " bytes (" + percentDone + "%)");
        }
    }
}

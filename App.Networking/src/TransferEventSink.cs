/*
 * Declares the callbacks a session makes on its owner for connection changes, directory listing
 * entries, errors, and the start, progress and end of each transfer.
 */
namespace App.Networking
{
    /// <summary>
    /// The owner of a session: receives its events. Direction 0 is an upload, 1 a download.
    /// </summary>
    internal interface TransferEventSink
    {
        void FireConnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime);
        void FireDisconnected(int statusCode, string description);
        void FireEndTransfer(int direction, string localFile, string remoteFile);
        void FireError(int errorCode, string description, string localFile, string remoteFile);
        void FireStartTransfer(int direction, string localFile, string remoteFile);
        /// <summary>
        /// The arrays let the owner hand values back to the caller, as with cancel.
        /// </summary>
        void FireTransfer(int direction, string localFile, string remoteFile, long bytesTransferred, int percentDone, byte[] text, bool[] cancel);
    }
}

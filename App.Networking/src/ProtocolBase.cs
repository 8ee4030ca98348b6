using System.Runtime.ExceptionServices;

namespace App.Networking
{
    /// <summary>
    /// Root of the connection classes: the shared constants, the charset of text on the wire and
    /// what happens between and after the steps of an action.
    /// </summary>
    internal abstract class ProtocolBase
    {
        /// <summary>No handle.</summary>
        internal static readonly byte[] EmptyHandle = new byte[0];
        /// <summary>Line ending of the server: LF.</summary>
        internal static byte[] ServerLineEnding = { 10 };
        /// <summary>Line ending of local files: CR LF.</summary>
        internal static byte[] LocalLineEnding = { 13, 10 };
        /// <summary>Root of remote paths.</summary>
        internal static string RootPath = "/";
        protected string charset = "UTF-8";

        internal void SetCharset(string charset)
        {
            this.charset = charset;
        }

        /// <summary>
        /// Hands on what has arrived meanwhile.
        /// </summary>
        internal virtual void ProcessPending()
        {
        }

        /// <summary>
        /// The error of an action goes to the caller of the action.
        /// </summary>
        internal void ThrowError(SftpException error)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}

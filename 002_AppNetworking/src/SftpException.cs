using System;

namespace App.Networking
{
    /// <summary>
    /// The library's error type: a numeric code with its message.
    /// </summary>
    internal class SftpException : Exception
    {
        private readonly int code;

        public SftpException(int code, string message) : base(message)
        {
            this.code = code;
        }

        internal int D()
        {
            return code;
        }

        internal string V()
        {
            return Message;
        }

        internal static string s(Exception error)
        {
            return error.Message;
        }
    }
}

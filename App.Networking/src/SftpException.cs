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

        internal int GetCode()
        {
            return code;
        }

        internal string GetMessage()
        {
            return Message;
        }

        internal static string MessageOf(Exception error)
        {
            return error.Message;
        }
    }
}

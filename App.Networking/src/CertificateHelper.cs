using System;
using System.Linq;
using System.Text;

namespace App.Networking
{
    /// <summary>
    /// Text and byte helpers of the SFTP session.
    /// </summary>
    internal static partial class CertificateHelper
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        internal static string Latin1Text(byte[] data)
        {
            return Latin1.GetString(data);
        }

        internal static byte[] Latin1Bytes(string text)
        {
            return Latin1.GetBytes(text);
        }

        internal static string Join(string[] items, string separator)
        {
            return string.Join(separator, items);
        }

        /// <summary>
        /// Splits text at separator, trimming the parts when trim is set and dropping empty parts
        /// unless keepEmpty is set.
        /// </summary>
        internal static string[] Split(string text, string separator, bool trim, bool keepEmpty)
        {
            return text.Split(new[] { separator }, StringSplitOptions.None)
                .Select(part => trim ? part.Trim() : part)
                .Where(part => keepEmpty || part.Length > 0).ToArray();
        }

        /// <summary>
        /// Hexadecimal digits of value, two per byte of width.
        /// </summary>
        internal static string Hex(int value, int width, bool upper)
        {
            return value.ToString((upper ? "X" : "x") + (width * 2));
        }

        internal static string[] SplitNonEmpty(string text, string separator)
        {
            return text.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The big-endian 32-bit number at offset.
        /// </summary>
        internal static int ReadBigEndianInt(byte[] data, int offset)
        {
            return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
        }
    }
}

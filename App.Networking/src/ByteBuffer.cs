/*
 * A growable byte buffer backed by a MemoryStream, with a byte-sequence comparison and an
 * array-copy helper beside it.
 */
using System.IO;
using System.Linq;

namespace App.Networking
{
    /// <summary>
    /// A byte array that grows as bytes are appended.
    /// </summary>
    internal class ByteBuffer
    {
        private readonly MemoryStream data = new MemoryStream();

        internal static bool AreEqual(byte[] a, byte[] b)
        {
            // True only when both arrays have the same length and the same bytes; SequenceEqual
            // throws on a null argument.
            return a.SequenceEqual(b);
        }

        internal void Append(byte value)
        {
            data.WriteByte(value);
        }

        internal byte[] ToArray()
        {
            // Returns a new copy of the bytes appended so far.
            return data.ToArray();
        }
    }

    internal static class ArrayUtil
    {
        internal static void Copy(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count)
        {
            System.Array.Copy(source, sourceOffset, target, targetOffset, count);
        }
    }
}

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

        internal static bool y(byte[] a, byte[] b)
        {
            return a.SequenceEqual(b);
        }

        internal void d(byte value)
        {
            data.WriteByte(value);
        }

        internal byte[] W()
        {
            return data.ToArray();
        }
    }

    internal static class ArrayUtil
    {
        internal static void A(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count)
        {
            System.Array.Copy(source, sourceOffset, target, targetOffset, count);
        }
    }
}

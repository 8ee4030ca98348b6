using System.IO;

namespace App.Networking
{
    /// <summary>
    /// A local stream as the transfers use it. A class despite its name: FileWriter derives from
    /// it and sets Stream, and an upload source is one of these around a file opened for reading.
    /// </summary>
    internal class IFileStream
    {
        protected internal Stream Stream;

        internal void Write(byte[] data)
        {
            Stream.Write(data, 0, data.Length);
        }

        internal void Write(byte[] data, int offset, int count)
        {
            Stream.Write(data, offset, count);
        }

        internal int Read(byte[] buffer, int offset, int count)
        {
            return Stream.Read(buffer, offset, count);
        }

        internal void Close()
        {
            Stream.Close();
        }
    }
}

/*
 * Pairs a ChunkedDataAck with the terminal name it belongs to. Both are plain settable properties,
 * filled by the two-argument constructor or set later.
 */
using ObdaLor.Api.Models;

namespace ObdaLor.Api.Internals
{
    /// <summary>
    /// کانتینر جواب ارسال قطعه به قطعه داده
    /// </summary>
    public class ChunkDataAckContainer
    {
        public ChunkDataAckContainer()
        {
        }

        public ChunkDataAckContainer(ChunkedDataAck chunkedDataAck, string terminalName)
        {
            ChunkedDataAck = chunkedDataAck;
            TerminalName = terminalName;
        }

        public ChunkedDataAck ChunkedDataAck { set; get; }

        public string TerminalName { set; get; }
    }
}

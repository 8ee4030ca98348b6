/*
 * Gives the WebSocket tests a ten-second Timeout that bounds their waits, plus cancellation tokens
 * and polling built on it. It also holds a frame builder and RawClient, which talks over a plain
 * or TLS socket so tests can send handshakes and frames that a normal client never produces.
 * RawClient reads only what a test asks for: first the HTTP head, then one frame at a time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ObdaLor.Tests.WebSocket
{
    /// <summary>Free loopback ports, bounded polling, and a raw socket client that speaks frames by hand.</summary>
    internal static class WebSocketTestKit
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Binding to port 0 makes the system assign a free loopback port, which is read and
        /// released before returning.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static CancellationToken Cancel()
        {
            // The source cancels itself after Timeout, so an async call given this token gives up
            // instead of hanging.
            return new CancellationTokenSource(Timeout).Token;
        }

        /// <summary>
        /// Checks the condition at once and then every 20 ms. Returns true as soon as it holds, or
        /// false once ten seconds pass without it.
        /// </summary>
        public static bool Until(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Builds one frame: FIN and opcode, optionally masked with a fixed key.</summary>
        public static byte[] Frame(int opcode, bool fin, bool masked, byte[] payload)
        {
            var key = new byte[] { 1, 2, 3, 4 };
            var frame = new byte[2 + (masked ? 4 : 0) + payload.Length];
            // FIN is the top bit and the opcode the low four bits: Frame(9, true, ...) starts with
            // 0x89, and Frame(2, false, ...) with 0x02.
            frame[0] = (byte)((fin ? 0x80 : 0) | opcode);
            // The length goes straight into the 7-bit field, so payloads must stay under 126
            // bytes.
            frame[1] = (byte)((masked ? 0x80 : 0) | payload.Length);
            if (masked) Buffer.BlockCopy(key, 0, frame, 2, 4);
            // Masking XORs byte i with key[i & 3], so the masked payload {1, 2} is written as {0,
            // 0} after the key.
            for (int i = 0; i < payload.Length; i++)
                frame[2 + (masked ? 4 : 0) + i] = (byte)(masked ? payload[i] ^ key[i & 3] : payload[i]);
            return frame;
        }

        /// <summary>A TCP client on 127.0.0.1 that sends what the test writes and reads the server's bytes.</summary>
        public sealed class RawClient : IDisposable
        {
            private readonly TcpClient tcp = new TcpClient();
            private readonly System.IO.Stream stream;

            /// <summary>With tls, runs TLS first, trusting only the test certificate (CN=localhost).</summary>
            public RawClient(int port, bool tls = false)
            {
                tcp.Connect(IPAddress.Loopback, port);
                // Reads time out after Timeout, so a silent server makes a read throw rather than
                // block.
                tcp.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
                stream = tcp.GetStream();
                if (tls)
                {
                    var ssl = new System.Net.Security.SslStream(stream, false, (s, cert, chain, errors) => cert.Subject == "CN=localhost");
                    ssl.AuthenticateAsClient("localhost");
                    stream = ssl;
                }
            }

            public void Send(byte[] data)
            {
                stream.Write(data, 0, data.Length);
            }

            public void Send(string text)
            {
                Send(Encoding.ASCII.GetBytes(text));
            }

            /// <summary>Sends a valid upgrade request for path and returns the reply's head.</summary>
            public string Upgrade(string path)
            {
                Send("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                     "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
                return ReadHead();
            }

            public string ReadHead()
            {
                var head = new StringBuilder();
                // Reads one byte at a time so that no byte past the blank line is consumed. A
                // closed socket ends the loop with whatever part of the head was read.
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    int b = stream.ReadByte();
                    if (b < 0) break;
                    head.Append((char)b);
                }
                return head.ToString();
            }

            /// <summary>Reads one unmasked server frame: its opcode and payload; opcode -1 when the socket closed.</summary>
            public int ReadFrame(out byte[] payload)
            {
                payload = new byte[0];
                var head = new byte[2];
                if (!ReadExactly(head)) return -1;
                // Handles the 7-bit length and the 16-bit form (marker 126): extension bytes
                // {0x01, 0x00} give 256. No mask key is read, because server frames are unmasked.
                int length = head[1] & 0x7F;
                if (length == 126)
                {
                    var ext = new byte[2];
                    ReadExactly(ext);
                    length = (ext[0] << 8) | ext[1];
                }
                payload = new byte[length];
                ReadExactly(payload);
                return head[0] & 0x0F;
            }

            /// <summary>True when the server has closed the socket.</summary>
            public bool Closed()
            {
                try
                {
                    // End of stream means the server closed, and an IOException counts the same. A
                    // byte that does arrive is consumed.
                    return stream.ReadByte() < 0;
                }
                catch (System.IO.IOException)
                {
                    return true;
                }
            }

            /// <summary>
            /// Loops because Read may return fewer bytes than asked. Returns false if the stream
            /// ends first.
            /// </summary>
            private bool ReadExactly(byte[] buffer)
            {
                int at = 0;
                while (at < buffer.Length)
                {
                    int n = stream.Read(buffer, at, buffer.Length - at);
                    if (n <= 0) return false;
                    at += n;
                }
                return true;
            }

            public void Dispose()
            {
                tcp.Close();
            }
        }
    }
}

/*
 * Tests Wsserver's WebSocket protocol handling on a loopback port chosen at SetUp. Well-formed
 * traffic comes from .NET's ClientWebSocket, with each async call bounded by a Timeout token.
 * Rule-breaking traffic, such as unmasked frames or bad upgrade requests, comes from
 * WebSocketTestKit.RawClient. Every DataIn event goes into a blocking queue, so tests can wait for
 * messages or check that none arrived.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using nsoftware.IPWorksWS;
using NUnit.Framework;

namespace ObdaLor.Tests.WebSocket
{
    /// <summary>The WebSocket engine's protocol rules, through Wsserver on 127.0.0.1.</summary>
    [TestFixture]
    public class WsserverEngineTest
    {
        private Wsserver server;
        private int port;
        private BlockingCollection<WsserverDataInEventArgs> dataIn;

        [SetUp]
        public void SetUp()
        {
            dataIn = new BlockingCollection<WsserverDataInEventArgs>();
            server = new Wsserver(null) { LocalHost = "127.0.0.1", LocalPort = 0 };
            server.OnDataIn += (s, e) => dataIn.Add(e);
            server.Listening = true;
            port = server.LocalPort;
        }

        [TearDown]
        public void TearDown()
        {
            server.Shutdown();
        }

        private ClientWebSocket Connect()
        {
            var client = new ClientWebSocket();
            // Blocks until the handshake completes. Wait rethrows a failed or cancelled connect as
            // an AggregateException.
            client.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/rules"), WebSocketTestKit.Cancel()).Wait();
            return client;
        }

        private static WebSocketReceiveResult Receive(ClientWebSocket client)
        {
            return client.ReceiveAsync(new ArraySegment<byte>(new byte[1024]), WebSocketTestKit.Cancel()).Result;
        }

        [Test]
        public void AFragmentedMaskedMessageArrivesWhole()
        {
            server.Config("BufferMessage=true");
            using (var client = Connect())
            {
                // Sending with endOfMessage false and then true produces a text frame and a
                // continuation frame. BufferMessage makes the server join them into one DataIn
                // with EOM set.
                client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("frag")), WebSocketMessageType.Text, false, WebSocketTestKit.Cancel()).Wait();
                client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("mented")), WebSocketMessageType.Text, true, WebSocketTestKit.Cancel()).Wait();
                WsserverDataInEventArgs e;
                Assert.That(dataIn.TryTake(out e, WebSocketTestKit.Timeout));
                Assert.That(e.Text, Is.EqualTo("fragmented"));
                Assert.That(e.DataFormat, Is.EqualTo(1));
                Assert.That(e.EOM, Is.True);
            }
        }

        [Test]
        public void WithoutBufferingFragmentsArriveInOrderWithTheirMessageType()
        {
            using (var raw = new WebSocketTestKit.RawClient(port))
            {
                raw.Upgrade("/rules");
                // Sends a binary frame without FIN, a ping in the middle, then a final
                // continuation. Without buffering, each data frame gives its own DataIn and the
                // continuation takes format 2. The control frame in between gives no DataIn.
                raw.Send(WebSocketTestKit.Frame(2, false, true, new byte[] { 1, 2 }));
                raw.Send(WebSocketTestKit.Frame(9, true, true, new byte[0]));
                raw.Send(WebSocketTestKit.Frame(0, true, true, new byte[] { 3 }));
                WsserverDataInEventArgs first, last;
                Assert.That(dataIn.TryTake(out first, WebSocketTestKit.Timeout));
                Assert.That(dataIn.TryTake(out last, WebSocketTestKit.Timeout));
                Assert.That(new[] { first.DataFormat, last.DataFormat }, Is.EqualTo(new[] { 2, 2 }));
                Assert.That(new[] { first.EOM, last.EOM }, Is.EqualTo(new[] { false, true }));
                Assert.That(first.TextB, Is.EqualTo(new byte[] { 1, 2 }));
                Assert.That(last.TextB, Is.EqualTo(new byte[] { 3 }));
            }
        }

        [Test]
        public void AnUnmaskedClientFrameIsRefusedWithProtocolError()
        {
            using (var raw = new WebSocketTestKit.RawClient(port))
            {
                // RFC 6455's own example key and accept value.
                StringAssert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", raw.Upgrade("/rules"));
                // Client frames must be masked. The server answers with a close frame (opcode 8)
                // whose first two payload bytes hold 1002, big-endian, and then closes. Nothing
                // reaches DataIn.
                raw.Send(WebSocketTestKit.Frame(1, true, false, Encoding.UTF8.GetBytes("plain")));
                byte[] payload;
                Assert.That(raw.ReadFrame(out payload), Is.EqualTo(8));
                Assert.That((payload[0] << 8) | payload[1], Is.EqualTo(1002));
                Assert.That(raw.Closed());
                Assert.That(dataIn.Count, Is.EqualTo(0));
            }
        }

        /// <summary>
        /// The first request lacks the upgrade headers and gets 400. The second is complete but
        /// asks for version 8, so it gets 426, Upgrade Required.
        /// </summary>
        [TestCase("GET /rules HTTP/1.1\r\nHost: x\r\n\r\n", "HTTP/1.1 400")]
        [TestCase("GET /rules HTTP/1.1\r\nHost: x\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 8\r\n\r\n", "HTTP/1.1 426")]
        public void ABadHandshakeIsRefused(string request, string status)
        {
            using (var raw = new WebSocketTestKit.RawClient(port))
            {
                raw.Send(request);
                StringAssert.StartsWith(status, raw.ReadHead());
                Assert.That(raw.Closed());
            }
        }

        [Test]
        public void PingGetsPongWithTheSamePayload()
        {
            using (var raw = new WebSocketTestKit.RawClient(port))
            {
                raw.Upgrade("/rules");
                // A ping's payload must come back unchanged in a pong, opcode 10.
                raw.Send(WebSocketTestKit.Frame(9, true, true, Encoding.UTF8.GetBytes("are you there")));
                byte[] payload;
                Assert.That(raw.ReadFrame(out payload), Is.EqualTo(10));
                Assert.That(Encoding.UTF8.GetString(payload), Is.EqualTo("are you there"));
            }
        }

        [Test]
        public void ACloseHandshakeEndsTheConnectionWithItsCode()
        {
            string id = null;
            server.OnConnected += (s, e) => id = e.ConnectionId;
            using (var client = Connect())
            {
                Assert.That(WebSocketTestKit.Until(() => id != null));
                // 4000 lies in the close-code range that WebSocket leaves to applications. The
                // server echoes the code and description, which completes the close, and then
                // removes the connection from Connections.
                client.CloseAsync((WebSocketCloseStatus)4000, "done", WebSocketTestKit.Cancel()).Wait();
                Assert.That((int)client.CloseStatus, Is.EqualTo(4000));
                Assert.That(client.CloseStatusDescription, Is.EqualTo("done"));
                Assert.That(WebSocketTestKit.Until(() => server.Connections[id] == null));
            }
        }

        [Test]
        public void AFrameOverMaxFrameSizeIsRefused()
        {
            // The 17-byte frame is one byte over the limit. The server closes with MessageTooBig
            // (1009) and raises no DataIn.
            server.Config("MaxFrameSize=16");
            using (var client = Connect())
            {
                client.SendAsync(new ArraySegment<byte>(new byte[17]), WebSocketMessageType.Binary, true, WebSocketTestKit.Cancel()).Wait();
                var result = Receive(client);
                Assert.That(result.MessageType, Is.EqualTo(WebSocketMessageType.Close));
                Assert.That(result.CloseStatus, Is.EqualTo(WebSocketCloseStatus.MessageTooBig));
                Assert.That(dataIn.Count, Is.EqualTo(0));
            }
        }
    }
}

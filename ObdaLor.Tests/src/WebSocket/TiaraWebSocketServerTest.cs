/*
 * Drives a TiaraWebSocketServer on a free loopback port with ClientWebSocket clients, or a raw TLS
 * client, and checks traffic in both directions. A terminal is named by the URI path it connects
 * on, and the server's send and byte-count methods take that name. Connect waits until
 * GetBytesSent for the name stops returning -1 before a test sends to it. Data from terminals
 * arrives through the observable and is queued in received, which Next drains with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using NUnit.Framework;
using ObdaLor.Protocol;
using ObdaLor.Protocol.Intermediates;
using ObdaLor.Protocol.WebSocket;

namespace ObdaLor.Tests.WebSocket
{
    /// <summary>The terminals' WebSocket server, driven by a ClientWebSocket on 127.0.0.1.</summary>
    [TestFixture]
    public class TiaraWebSocketServerTest
    {
        private int port;
        private TiaraWebSocketServer server;
        private BlockingCollection<WebSocketDataModel> received;

        [SetUp]
        public void SetUp()
        {
            port = WebSocketTestKit.FreePort();
            server = new TiaraWebSocketServer(port);
            received = new BlockingCollection<WebSocketDataModel>();
            // Subscribed before Start, so data from the first terminal is already collected.
            server.GetWebSocketObservable().Subscribe(m => received.Add(m));
            server.Start();
        }

        [TearDown]
        public void TearDown()
        {
            server.Stop();
        }

        /// <summary>
        /// Returns only after the server answers 0 for the name. An unknown name gives -1, and a
        /// send issued before registration would report false.
        /// </summary>
        private ClientWebSocket Connect(string terminal)
        {
            var client = new ClientWebSocket();
            client.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/" + terminal), WebSocketTestKit.Cancel()).Wait();
            Assert.That(WebSocketTestKit.Until(() => server.GetBytesSent(terminal).Result == 0), "terminal known by its name");
            return client;
        }

        /// <summary>
        /// Reads a single ReceiveAsync result into a 64 KiB buffer. A message needing more than one
        /// read comes back only in part.
        /// </summary>
        private static string ReceiveText(ClientWebSocket client, out WebSocketMessageType type)
        {
            var buffer = new byte[65536];
            var result = client.ReceiveAsync(new ArraySegment<byte>(buffer), WebSocketTestKit.Cancel()).Result;
            type = result.MessageType;
            return Encoding.UTF8.GetString(buffer, 0, result.Count);
        }

        /// <summary>
        /// Waits up to WebSocketTestKit.Timeout and fails the test if the terminal's data did not
        /// arrive.
        /// </summary>
        private WebSocketDataModel Next()
        {
            WebSocketDataModel model;
            Assert.That(received.TryTake(out model, WebSocketTestKit.Timeout), "data from the terminal");
            return model;
        }

        [Test]
        public void TextAndBinaryFromATerminalComeOutOfTheObservable()
        {
            using (var client = Connect("t1"))
            {
                // The non-ASCII character checks that the server decodes text as UTF-8.
                client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("héllo")), WebSocketMessageType.Text, true, WebSocketTestKit.Cancel()).Wait();
                client.SendAsync(new ArraySegment<byte>(new byte[] { 0, 1, 255 }), WebSocketMessageType.Binary, true, WebSocketTestKit.Cancel()).Wait();

                var text = Next();
                // DataFormat is 1 for a text message and 2 for a binary one, with the binary bytes
                // in TextB.
                Assert.That(text.DataFormat, Is.EqualTo(1));
                Assert.That(text.Text, Is.EqualTo("héllo"));
                var binary = Next();
                Assert.That(binary.DataFormat, Is.EqualTo(2));
                Assert.That(binary.TextB, Is.EqualTo(new byte[] { 0, 1, 255 }));
            }
        }

        [Test]
        public void ASubscriberFailingOnOneMessageLosesNoLaterMessages()
        {
            // A second subscriber throws on "first". The first subscriber must still receive
            // "second".
            server.GetWebSocketObservable().Subscribe(m => { if (m.Text == "first") throw new InvalidOperationException("subscriber failed"); });
            using (var client = Connect("t5"))
            {
                client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("first")), WebSocketMessageType.Text, true, WebSocketTestKit.Cancel()).Wait();
                Assert.That(Next().Text, Is.EqualTo("first"));
                client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("second")), WebSocketMessageType.Text, true, WebSocketTestKit.Cancel()).Wait();
                Assert.That(Next().Text, Is.EqualTo("second"));
            }
        }

        [Test]
        public void TextBinaryAndFileReachTheTerminalAndBytesSentTellsTheSize()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 7, 8, 9, 10 });
            try
            {
                using (var client = Connect("t2"))
                {
                    WebSocketMessageType type;
                    Assert.That(server.SendText("abc€", "t2").Result, Is.True);
                    Assert.That(ReceiveText(client, out type), Is.EqualTo("abc€"));
                    Assert.That(type, Is.EqualTo(WebSocketMessageType.Text));
                    // "abc€" is 3 ASCII bytes plus 3 UTF-8 bytes for the euro sign, giving 6.
                    Assert.That(server.GetBytesSent("t2").Result, Is.EqualTo(6));

                    Assert.That(server.SendBinary(new byte[] { 1, 2, 3 }, "t2").Result, Is.True);
                    ReceiveText(client, out type);
                    Assert.That(type, Is.EqualTo(WebSocketMessageType.Binary));
                    // The count is 3 after the binary send, not 9, so GetBytesSent reports the
                    // last message rather than a running total.
                    Assert.That(server.GetBytesSent("t2").Result, Is.EqualTo(3));

                    Assert.That(server.SendFile(file, "t2").Result, Is.True);
                    var buffer = new byte[16];
                    var result = client.ReceiveAsync(new ArraySegment<byte>(buffer), WebSocketTestKit.Cancel()).Result;
                    Assert.That(buffer.Take(result.Count), Is.EqualTo(new byte[] { 7, 8, 9, 10 }));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Test]
        public void UnknownTerminalEmptyDataOrMissingFileGiveFalse()
        {
            using (Connect("t3"))
            {
                Assert.That(server.SendText("x", "nobody").Result, Is.False);
                Assert.That(server.SendText("", "t3").Result, Is.False);
                Assert.That(server.SendBinary(new byte[0], "t3").Result, Is.False);
                Assert.That(server.SendFile("/no/such/file", "t3").Result, Is.False);
                Assert.That(server.GetBytesSent("nobody").Result, Is.EqualTo(-1));
            }
        }

        [Test]
        public void StopEndsTheServer()
        {
            using (var client = Connect("t4"))
            {
                // Stops the server while a client is connected. The pending receive may fault,
                // hence the caught AggregateException, and the wait is bounded by Timeout.
                server.Stop();
                var buffer = new byte[16];
                try
                {
                    client.ReceiveAsync(new ArraySegment<byte>(buffer), WebSocketTestKit.Cancel()).Wait(WebSocketTestKit.Timeout);
                }
                catch (AggregateException)
                {
                }
                Assert.That(client.State, Is.Not.EqualTo(WebSocketState.Open));
                // A fresh TCP connect being refused shows the listener itself is closed, not only
                // the one connection.
                Assert.That(() => new System.Net.Sockets.TcpClient().Connect(IPAddress.Loopback, port), Throws.InstanceOf<System.Net.Sockets.SocketException>());
            }
        }

        [Test]
        public void TheTlsFormServesWss()
        {
            // Swaps the plain server for one built with a certificate from the test data folder,
            // on a new free port, feeding the same received queue.
            server.Stop();
            port = WebSocketTestKit.FreePort();
            string pfx = Path.Combine(TestContext.CurrentContext.TestDirectory, "data", "Api", "localhost.pfx");
            server = new TiaraWebSocketServer(new ServerCertificate(pfx, "test"), port);
            server.GetWebSocketObservable().Subscribe(m => received.Add(m));
            server.Start();
            using (var raw = new WebSocketTestKit.RawClient(port, true))
            {
                // The raw client performs the HTTP upgrade by hand; a 101 Switching Protocols
                // reply means the handshake over TLS succeeded.
                StringAssert.StartsWith("HTTP/1.1 101", raw.Upgrade("/secure"));
                // Opcode 1 is a text frame in the WebSocket standard.
                raw.Send(WebSocketTestKit.Frame(1, true, true, Encoding.UTF8.GetBytes("over tls")));
                Assert.That(Next().Text, Is.EqualTo("over tls"));
                // Retried with Until because the "secure" terminal may not be registered yet when
                // its first frame has been read.
                Assert.That(WebSocketTestKit.Until(() => server.SendText("back", "secure").Result));
                byte[] payload;
                Assert.That(raw.ReadFrame(out payload), Is.EqualTo(1));
                Assert.That(Encoding.UTF8.GetString(payload), Is.EqualTo("back"));
            }
        }
    }
}

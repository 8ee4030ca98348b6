/*
 * Runs WebSocketClientConnection against an in-process Wsserver on a loopback port chosen at
 * SetUp. Server DataIn events and the client's sink callbacks go into blocking queues. Tests take
 * from those queues with WebSocketTestKit.Timeout, so a missing message fails after ten seconds
 * instead of hanging. The server's OnConnected handler stores the connection id on another thread,
 * so tests poll for it with Until before they use that connection.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using CertificateSelector;
using nsoftware.IPWorksWS;
using NUnit.Framework;

namespace ObdaLor.Tests.WebSocket
{
    /// <summary>The library's WebSocket client against its Wsserver on 127.0.0.1.</summary>
    [TestFixture]
    public class WebSocketClientTest
    {
        private Wsserver server;
        private string url;
        private string connectionId;
        private BlockingCollection<WsserverDataInEventArgs> serverIn;
        private Sink sink;
        private WebSocketClientConnection client;

        /// <summary>
        /// Turns the sink callbacks into strings in Events (a status code, plus the description for
        /// disconnects) and puts incoming payloads with their format into Data. Header,
        /// ready-to-send, redirect and cookie callbacks are ignored.
        /// </summary>
        private sealed class Sink : WebSocketEventSink
        {
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            public readonly BlockingCollection<Tuple<int, byte[]>> Data = new BlockingCollection<Tuple<int, byte[]>>();

            public void FireConnected(int statusCode, string description) { Events.Add("connected"); }
            public void FireConnectionStatus(string connectionEvent, int statusCode, string description) { Events.Add("status " + statusCode); }
            public void FireDataIn(int dataFormat, byte[] data, bool isFinal) { Data.Add(Tuple.Create(dataFormat, data)); }
            public void FireDisconnected(int statusCode, string description) { Events.Add("disconnected " + statusCode + " " + description); }
            public void FireError(int errorCode, string description) { Events.Add("error " + errorCode); }
            public void FireHeader(string field, string value) { }
            public void FireReadyToSend() { }
            public void FireRedirect(string location, bool[] retry) { }
            public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) { }

            /// <summary>
            /// Skips events until one starts with prefix, so earlier events such as "connected"
            /// don't break a test. Returns null once no event arrives within the timeout.
            /// </summary>
            public string Next(string prefix)
            {
                string e;
                while (Events.TryTake(out e, WebSocketTestKit.Timeout))
                    if (e.StartsWith(prefix)) return e;
                return null;
            }
        }

        private sealed class Bytes : MessageStream
        {
            public Bytes(byte[] data) { InnerStream = new System.IO.MemoryStream(data); }
        }

        [SetUp]
        public void SetUp()
        {
            serverIn = new BlockingCollection<WsserverDataInEventArgs>();
            // LocalPort 0 lets the system pick a free port. The URL reads LocalPort only after
            // Listening is set, when that port is known.
            server = new Wsserver(null) { LocalHost = "127.0.0.1", LocalPort = 0 };
            server.OnDataIn += (s, e) => serverIn.Add(e);
            server.OnConnected += (s, e) => connectionId = e.ConnectionId;
            server.Listening = true;
            url = "ws://127.0.0.1:" + server.LocalPort + "/client";
            sink = new Sink();
            client = new WebSocketClientConnection(sink, null);
        }

        [TearDown]
        public void TearDown()
        {
            client.SetConnected(false, false);
            server.Shutdown();
        }

        [Test]
        public void TextAndBinaryTravelBothWays()
        {
            client.Connect(url);
            Assert.That(client.IsConnected());
            Assert.That(WebSocketTestKit.Until(() => connectionId != null));

            client.SendText("hi server");
            client.SetFrameType(2);
            // Offset 1 and count 2 send only {8, 7}. GetBytesSent then gives 2 rather than 11 (9
            // text bytes plus 2), so it counts just this last send.
            client.SendBinary(new byte[] { 9, 8, 7 }, 1, 2);
            WsserverDataInEventArgs text, binary;
            Assert.That(serverIn.TryTake(out text, WebSocketTestKit.Timeout));
            Assert.That(serverIn.TryTake(out binary, WebSocketTestKit.Timeout));
            Assert.That(text.DataFormat == 1 && text.Text == "hi server");
            Assert.That(binary.DataFormat, Is.EqualTo(2));
            Assert.That(binary.TextB, Is.EqualTo(new byte[] { 8, 7 }));
            Assert.That(client.GetBytesSent(), Is.EqualTo(2));

            // Setting DataToSend sends a text message and DataToSendB a binary one; they reach the
            // sink as formats 1 and 2.
            server.Connections[connectionId].DataToSend = "hi client";
            server.Connections[connectionId].DataToSendB = new byte[] { 0, 255 };
            Tuple<int, byte[]> first, second;
            Assert.That(sink.Data.TryTake(out first, WebSocketTestKit.Timeout));
            Assert.That(sink.Data.TryTake(out second, WebSocketTestKit.Timeout));
            Assert.That(first.Item1, Is.EqualTo(1));
            Assert.That(Encoding.UTF8.GetString(first.Item2), Is.EqualTo("hi client"));
            Assert.That(second.Item1, Is.EqualTo(2));
            Assert.That(second.Item2, Is.EqualTo(new byte[] { 0, 255 }));
        }

        [Test]
        public void AStreamLongerThanAFrameArrivesWholeAndInOrder()
        {
            server.Config("BufferMessage=true");
            client.Connect(url);
            // A 4-byte frame limit splits the 10 bytes into frames of 4, 4 and 2. With
            // BufferMessage set, the server must deliver them as one DataIn, in order.
            client.GetProperty(new ConfigReader("MaxFrameSize=4"));
            client.SendStream(new Bytes(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }), true);
            WsserverDataInEventArgs e;
            Assert.That(serverIn.TryTake(out e, WebSocketTestKit.Timeout));
            Assert.That(e.TextB, Is.EqualTo(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }));
            Assert.That(e.DataFormat, Is.EqualTo(2));
        }

        [Test]
        public void CloseSendsTheConfiguredStatusAndEndsBothSides()
        {
            client.Connect(url);
            Assert.That(WebSocketTestKit.Until(() => connectionId != null));
            // Close sends this configured code and description, and the client's own disconnect
            // event reports them.
            client.GetProperty(new ConfigReader("DisconnectStatusCode=4002"));
            client.GetProperty(new ConfigReader("DisconnectStatusDescription=leaving"));
            client.Close();
            Assert.That(sink.Next("disconnected"), Is.EqualTo("disconnected 4002 leaving"));
            Assert.That(client.IsConnected(), Is.False);
            Assert.That(WebSocketTestKit.Until(() => server.Connections[connectionId] == null));
        }

        [Test]
        public void AServerCloseIsReportedWithItsStatus()
        {
            client.Connect(url);
            Assert.That(WebSocketTestKit.Until(() => connectionId != null));
            server.Config("DisconnectStatusCode=4001");
            server.Disconnect(connectionId);
            // The server sends no description, so the event string ends in a space after the code.
            Assert.That(sink.Next("disconnected"), Is.EqualTo("disconnected 4001 "));
        }

        [Test]
        public void ASocketThatDropsWithoutACloseFrameIsReportedAs1006()
        {
            client.Connect(url);
            Assert.That(WebSocketTestKit.Until(() => connectionId != null));
            // Shutdown drops the socket without a close frame. WebSocket reserves 1006 for exactly
            // that case.
            server.Shutdown();
            Assert.That(sink.Next("disconnected"), Does.StartWith("disconnected 1006"));
        }

        [Test]
        public void ARefusedHandshakeLeavesTheClientDisconnected()
        {
            // Answering the upgrade with 403 refuses it. The client reports that status, stays
            // disconnected and throws ErrorInfo on send.
            server.OnWebSocketOpenRequest += (s, e) => e.StatusCode = 403;
            client.Connect(url);
            Assert.That(client.IsConnected(), Is.False);
            Assert.That(sink.Next("status"), Is.EqualTo("status 403"));
            Assert.That(() => client.SendText("x"), Throws.InstanceOf<ErrorInfo>());
        }

        [Test]
        public void ASubprotocolEchoedInTheSameCaseIsAccepted()
        {
            // The server sees the offered subprotocol in the client's own case, and the client
            // accepts the echoed value.
            server.OnWebSocketOpenRequest += (s, e) => Assert.That(e.SubProtocols, Is.EqualTo("Chat"));
            client.SetProtocol("Chat");
            client.Connect(url);
            Assert.That(client.IsConnected());
            Assert.That(client.GetProtocol(), Is.EqualTo("Chat"));
        }
    }
}

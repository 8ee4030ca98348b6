/*
 * Runs a ForwardingServer on loopback between a ClientWebSocket and a one-connection TCP echo
 * listener. An Owner handler picks the forward target for each connection and records relayed data
 * and errors. The server-wide target is a free port, so a client only reaches the echo when
 * FireWebSocketOpenRequest rewrites the target. Pointing the open request at another free port
 * tests an unreachable target instead. Events is filled from the proxy's callbacks, and the tests
 * drain it with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using CertificateSelector;
using NUnit.Framework;

namespace ObdaLor.Tests.WebSocket
{
    /// <summary>The forwarding proxy relaying a WebSocket client to a TCP echo on 127.0.0.1.</summary>
    [TestFixture]
    public class ForwardingProxyTest
    {
        private TcpListener echo;
        private ForwardingServer proxy;
        private Owner owner;

        /// <summary>
        /// Hands the proxy its forward target through the one-element forwardHosts and forwardPorts
        /// arrays, which act as output parameters. TargetPort must be set before the client
        /// connects.
        /// </summary>
        private sealed class Owner : ForwardingEventHandler
        {
            public int TargetPort;
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

            public void FireWebSocketOpenRequest(string connectionId, string requestUri, string requestHost, string requestOrigin, string[] subProtocols, string version, string extensions, int[] statusCode, string[] responseHeaders, string[] forwardHosts, int[] forwardPorts)
            {
                forwardHosts[0] = "127.0.0.1";
                forwardPorts[0] = TargetPort;
            }

            public void FireConnected(string connectionId) { }
            /// <summary>
            /// Records direction and text. The round-trip test expects 0 for client-to-target and 1
            /// for target-to-client.
            /// </summary>
            public void FireDataIn(string connectionId, byte[] data, int direction) { Events.Add(direction + ":" + Encoding.UTF8.GetString(data)); }
            public void FireDisconnected(string connectionId, int statusCode, string description) { }
            public void FireConnectionRequest(string address, int port, bool[] accept) { }
            public void FireError(string connectionId, int errorCode, string description) { Events.Add("error " + errorCode); }
        }

        [SetUp]
        public void SetUp()
        {
            echo = new TcpListener(IPAddress.Loopback, 0);
            echo.Start();
            // Accepts a single connection and writes back whatever it reads until the peer closes.
            // If the listener is stopped in TearDown, the resulting exception ends the thread
            // silently.
            new Thread(() =>
            {
                try
                {
                    using (var peer = echo.AcceptTcpClient())
                    {
                        var stream = peer.GetStream();
                        var buffer = new byte[1024];
                        int n;
                        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0) stream.Write(buffer, 0, n);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            owner = new Owner();
            // The tests read LocalPort back after setup to build the client URI.
            proxy = new ForwardingServer(owner, null) { LocalHost = "127.0.0.1", LocalPort = 0 };
            // The server-wide target is a port nothing listens on; only the open request's change reaches the echo.
            proxy.SetForwardHostName("127.0.0.1");
            proxy.SetForwardHostPort(WebSocketTestKit.FreePort());
            proxy.SetAcceptMode(true);
        }

        [TearDown]
        public void TearDown()
        {
            proxy.Shutdown();
            echo.Stop();
        }

        [Test]
        public void AClientIsRelayedToTheTargetTheOpenRequestChose()
        {
            // Read from the echo listener, which was bound to port 0, so the open request forwards
            // to the echo's real port.
            owner.TargetPort = ((IPEndPoint)echo.LocalEndpoint).Port;
            using (var client = new ClientWebSocket())
            {
                client.ConnectAsync(new Uri("ws://127.0.0.1:" + proxy.LocalPort + "/"), WebSocketTestKit.Cancel()).Wait();
                client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("round trip")), WebSocketMessageType.Text, true, WebSocketTestKit.Cancel()).Wait();
                var buffer = new byte[64];
                var result = client.ReceiveAsync(new ArraySegment<byte>(buffer), WebSocketTestKit.Cancel()).Result;
                Assert.That(Encoding.UTF8.GetString(buffer, 0, result.Count), Is.EqualTo("round trip"));
                string toHost, toClient;
                Assert.That(owner.Events.TryTake(out toHost, WebSocketTestKit.Timeout));
                Assert.That(owner.Events.TryTake(out toClient, WebSocketTestKit.Timeout));
                Assert.That(new[] { toHost, toClient }, Is.EqualTo(new[] { "0:round trip", "1:round trip" }));
            }
        }

        [Test]
        public void AnUnreachableTargetIsReportedAs4201AndClosesTheClientWith1011()
        {
            // A second free port with no listener, so the proxy cannot connect onward.
            owner.TargetPort = WebSocketTestKit.FreePort();
            using (var client = new ClientWebSocket())
            {
                client.ConnectAsync(new Uri("ws://127.0.0.1:" + proxy.LocalPort + "/"), WebSocketTestKit.Cancel()).Wait();
                var result = client.ReceiveAsync(new ArraySegment<byte>(new byte[64]), WebSocketTestKit.Cancel()).Result;
                // InternalServerError is close code 1011 in the WebSocket standard.
                Assert.That(result.CloseStatus, Is.EqualTo(WebSocketCloseStatus.InternalServerError));
                string error;
                Assert.That(owner.Events.TryTake(out error, WebSocketTestKit.Timeout));
                Assert.That(error, Is.EqualTo("error 4201"));
            }
        }
    }
}

/*
 * Runs a loopback demonstration with three local servers: a Wsserver that echoes text with a
 * prefix, a TCP echo thread, and a ForwardingServer proxy that relays to that echo. For each of
 * the two ports, a WebSocket client connects, sends the message and waits up to ten seconds for
 * the reply that FireDataIn puts into a blocking queue. The Program instance is the event sink for
 * both the client and the proxy. The exit code is the number of ports that got no reply.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CertificateSelector;
using nsoftware.IPWorksWS;

namespace CertificateSelector.Example
{
    /// <summary>
    /// Plays the owner of the library's WebSocket client and forwarding proxy, all on 127.0.0.1:
    /// the client talks to a Wsserver that echoes text, then through the proxy to a TCP echo.
    /// Usage: CertificateSelector.Example [message]
    /// </summary>
    internal sealed class Program : WebSocketEventSink, ForwardingEventHandler
    {
        /// <summary>
        /// Filled from the client's events in FireDataIn and drained by Main, so each send is
        /// matched with the next reply that arrives.
        /// </summary>
        private readonly BlockingCollection<string> replies = new BlockingCollection<string>();

        private static int Main(string[] args)
        {
            string message = args.Length > 0 ? args[0] : "hello";
            var program = new Program();

            // Port 0 asks the system for a free port, and LocalPort is read back in the loop to
            // build the URL.
            var server = new Wsserver(null) { LocalHost = "127.0.0.1", LocalPort = 0 };
            // Replies on the same connection by setting its DataToSend to the received text with a
            // prefix.
            server.OnDataIn += (s, e) => server.Connections[e.ConnectionId].DataToSend = "server echo: " + e.Text;
            server.Listening = true;

            var echo = new TcpListener(IPAddress.Loopback, 0);
            echo.Start();
            // A background thread cannot keep the process alive after Main returns.
            new Thread(() => Echo(echo)) { IsBackground = true }.Start();
            var proxy = new ForwardingServer(program, null) { LocalHost = "127.0.0.1", LocalPort = 0 };
            proxy.SetForwardHostName("127.0.0.1");
            proxy.SetForwardHostPort(((IPEndPoint)echo.LocalEndpoint).Port);
            proxy.SetAcceptMode(true);

            int failures = 0;
            // The same client steps run once against the server directly and once through the
            // proxy.
            foreach (int port in new[] { server.LocalPort, proxy.LocalPort })
            {
                string url = "ws://127.0.0.1:" + port + "/example";
                var client = new WebSocketClientConnection(program, null);
                client.Connect(url);
                Console.WriteLine("connected to {0}: {1}", url, client.IsConnected());
                client.SendText(message);
                string reply;
                // Waits up to 10000 ms; a timeout counts as a failure, and the loop moves on to
                // the next port.
                if (program.replies.TryTake(out reply, 10000))
                {
                    Console.WriteLine("came back: {0}", reply);
                }
                else
                {
                    Console.WriteLine("nothing came back");
                    failures++;
                }
                client.Close();
            }
            proxy.Shutdown();
            server.Shutdown();
            echo.Stop();
            // 0 when both replies came back, otherwise 1 or 2.
            return failures;
        }

        private static void Echo(TcpListener listener)
        {
            // Any socket error, such as the one raised when the listener is stopped while waiting,
            // just ends the thread.
            try
            {
                // Accepts a single client only and writes each chunk back until Read returns 0 at
                // end of stream.
                using (var peer = listener.AcceptTcpClient())
                {
                    var stream = peer.GetStream();
                    var buffer = new byte[4096];
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, n);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void FireDataIn(int dataFormat, byte[] data, bool isFinal)
        {
            // Every frame is decoded as UTF-8, whatever its dataFormat.
            replies.Add(Encoding.UTF8.GetString(data));
        }

        public void FireDisconnected(int statusCode, string description)
        {
            Console.WriteLine("client disconnected: {0} {1}", statusCode, description);
        }

        public void FireError(int errorCode, string description)
        {
            Console.WriteLine("client error {0}: {1}", errorCode, description);
        }

        /// <summary>
        /// The remaining client events are ignored.
        /// </summary>
        public void FireConnected(int statusCode, string description) { }
        public void FireConnectionStatus(string connectionEvent, int statusCode, string description) { }
        public void FireHeader(string field, string value) { }
        public void FireReadyToSend() { }
        public void FireRedirect(string location, bool[] retry) { }
        public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) { }

        public void FireWebSocketOpenRequest(string connectionId, string requestUri, string requestHost, string requestOrigin, string[] subProtocols, string version, string extensions, int[] statusCode, string[] responseHeaders, string[] forwardHosts, int[] forwardPorts)
        {
            // Reads only the first forward host and port, so it relies on each array holding at
            // least one element.
            Console.WriteLine("proxy: {0} asks for {1}, relayed to {2}:{3}", connectionId, requestUri, forwardHosts[0], forwardPorts[0]);
        }

        public void FireDataIn(string connectionId, byte[] data, int direction)
        {
            // Direction 0 is data from the client towards the host; any other value is the
            // reverse.
            Console.WriteLine("proxy: {0} {1} bytes", direction == 0 ? "client -> host" : "host -> client", data.Length);
        }

        public void FireError(string connectionId, int errorCode, string description)
        {
            Console.WriteLine("proxy error {0}: {1}", errorCode, description);
        }

        public void FireConnected(string connectionId) { }
        public void FireDisconnected(string connectionId, int statusCode, string description) { }
        public void FireConnectionRequest(string address, int port, bool[] accept) { }
    }
}

/*
 * Runs an MQTT broker with a single account on a free loopback port for the whole fixture and
 * drives it through MqttLink clients and raw TCP or TLS sockets. Each test checks one broker rule:
 * filter matching, QoS 1 acknowledgement, refused logins, takeover of a duplicate client id,
 * keep-alive expiry and the TLS listener. The broker and every handler added to it are shared
 * across tests, so each test uses its own client id and filters events by it.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NUnit.Framework;
using ObdaLor.Protocol;
using ObdaLor.Protocol.Communication;
using ObdaLor.Protocol.Managers;
using ObdaLor.Protocol.Messages;
using ObdaLor.Protocol.Net;
using TerminalStandIn;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class BrokerTests
    {
        /// <summary>
        /// Milliseconds any single wait may take before it counts as a failure; it is also passed
        /// to the TLS listener.
        /// </summary>
        private const int Wait = 5000;
        private TiaraBroker broker;
        private int port;

        [OneTimeSetUp]
        public void StartBroker()
        {
            // FreePort also writes this port and the loopback address into the shared
            // TiaraSettings instance.
            port = ServerFixture.FreePort();
            var uac = new TiaraUacManager();
            uac.AddUser("terminal", "secret");
            broker = new TiaraBroker(new TiaraTcpCommunicationLayer(port), TiaraSettings.Instance, uac);
            broker.Start();
        }

        [OneTimeTearDown]
        public void StopBroker()
        {
            broker.Stop();
        }

        /// <summary>
        /// Connects and hands back the CONNACK return code through code; the link is returned even
        /// when refused, so the caller still disposes it.
        /// </summary>
        private MqttLink Link(string clientId, out byte code, string password = "secret")
        {
            var link = new MqttLink("127.0.0.1", port);
            code = link.Connect(clientId, "terminal", password);
            return link;
        }

        [Test]
        public void WildcardFiltersMatchTheirLevels()
        {
            var received = new BlockingCollection<string>();
            using (var subscriber = Link("sub1", out _))
            {
                subscriber.Received += p => received.Add(p.Topic);
                // Plus matches exactly one level and a trailing hash also matches its parent
                // level, so of the seven topics published next only /clients/requests/sub1, /a and
                // /a/b/c are delivered.
                Assert.IsTrue(subscriber.Subscribe("/clients/+/sub1", "/a/#"));
                foreach (var topic in new[] { "/clients/requests/sub1", "/clients/requests/other", "/clients/x/y/sub1", "/b/a", "/a", "/a/b/c", "end/#" })
                {
                    // end/# goes out here as a topic name before the end/# subscription exists, so
                    // it is not delivered.
                    broker.PublishRequest(topic, Encoding.UTF8.GetBytes(topic), 0, false);
                }
                subscriber.Subscribe("end/#");
                broker.PublishRequest("end/x", new byte[] { 1 }, 0, false);
                // Each take waits up to Wait; a missing delivery becomes null and breaks the
                // ordered comparison below.
                var topics = Enumerable.Range(0, 4).Select(_ => received.TryTake(out var t, Wait) ? t : null).ToList();
                CollectionAssert.AreEqual(new[] { "/clients/requests/sub1", "/a", "/a/b/c", "end/x" }, topics);
            }
        }

        [Test]
        public void QosOnePublishIsAcknowledgedAndRaisedOnce()
        {
            var received = new TaskCompletionSource<TiaraMsgPublish>();
            // TrySetResult keeps only the first matching message, and the client-id check ignores
            // traffic from other tests on the shared broker.
            broker.TiaraMsgReceived += (client, message) => { if (client.ClientId == "qos1") received.TrySetResult(message); };
            using (var link = Link("qos1", out _))
            {
                // Publish returns the packet id, which WaitAck uses to find the broker's
                // acknowledgement.
                var id = link.Publish("/clients/responses/qos1", new byte[] { 7 }, 1);
                Assert.IsTrue(link.WaitAck(id));
                Assert.IsTrue(received.Task.Wait(Wait));
                Assert.AreEqual(1, received.Task.Result.QosLevel);
                CollectionAssert.AreEqual(new byte[] { 7 }, received.Task.Result.Message);
            }
        }

        [Test]
        public void WrongPasswordIsRefused()
        {
            var connected = false;
            // The |= keeps the flag set once any connect event for this id has been seen.
            broker.TiaraConnected += client => connected |= client.ClientId == "refused1";
            using (Link("refused1", out var code, "wrong"))
            {
                // 4 is the MQTT 3.1.1 CONNACK return code for a bad user name or password.
                Assert.AreEqual(4, code);
            }
            Assert.IsFalse(connected);
            // A refused client must not be left in the broker's client list either.
            Assert.IsFalse(broker.GetClients().Any(c => c.ClientId == "refused1"));
        }

        [Test]
        public void SecondConnectWithSameIdReplacesTheFirst()
        {
            var firstClosed = new TaskCompletionSource<bool>();
            using (var first = Link("twice1", out _))
            {
                // Hooked before the second connect, because that connect is what closes this first
                // link.
                first.Closed += () => firstClosed.TrySetResult(true);
                using (var second = Link("twice1", out var code))
                {
                    Assert.AreEqual(0, code);
                    Assert.IsTrue(firstClosed.Task.Wait(Wait));
                    // After the takeover, exactly one client with this id remains, and it is the
                    // connected one.
                    var clients = broker.GetClients().Where(c => c.ClientId == "twice1").ToList();
                    Assert.AreEqual(1, clients.Count);
                    Assert.IsTrue(clients[0].IsConnected);
                    Assert.IsTrue(second.IsOpen);
                }
            }
        }

        [Test]
        public void PingIsAnsweredAndSilencePastTheKeepAliveDropsTheTerminal()
        {
            var dropped = new TaskCompletionSource<TiaraClient>();
            broker.TiaraDisconnected += client => { if (client.ClientId == "idle1") dropped.TrySetResult(client); };
            // Raw socket, so the test controls every packet and can stay silent after the ping.
            using (var tcp = new TcpClient("127.0.0.1", port))
            {
                var stream = tcp.GetStream();
                stream.ReadTimeout = Wait;
                foreach (var packet in new[] { MqttPacket.ConnectRequest("idle1", "terminal", "secret", 1), new MqttPacket(MqttPacket.PingReq, 0, null) })
                {
                    var bytes = packet.ToBytes();
                    stream.Write(bytes, 0, bytes.Length);
                }
                // The broker replies in order: CONNACK for the connect, then PINGRESP for the
                // ping.
                Assert.AreEqual(MqttPacket.ConnAck, MqttPacket.Read(stream).Type);
                Assert.AreEqual(MqttPacket.PingResp, MqttPacket.Read(stream).Type);
                // A keep-alive of 1 s: nothing more within 1.5 s and the broker closes the connection.
                Assert.IsNull(MqttPacket.Read(stream));
                Assert.IsTrue(dropped.Task.Wait(Wait));
            }
        }

        [Test]
        public void SecureListenerAcceptsTerminalsOverTls()
        {
            // The self-signed test certificate for localhost that the WebSocket tests use too.
            var certificate = new X509Certificate2(System.IO.Path.Combine(TestContext.CurrentContext.TestDirectory, "data", "Api", "localhost.pfx"), "test");
            // A second broker on its own port, so the shared plain broker is untouched; its UAC
            // manager has no users, and the connect below carries no credentials.
            var securePort = ServerFixture.FreePort();
            var secureBroker = new TiaraBroker(new TiaraTcpCommunicationLayer(securePort, true, certificate, TiaraSslProtocols.TLSv1_2, Wait, null, null), TiaraSettings.Instance, new TiaraUacManager());
            var connected = new TaskCompletionSource<TiaraClient>();
            secureBroker.TiaraConnected += client => connected.TrySetResult(client);
            secureBroker.Start();
            try
            {
                // The certificate callback returns true for any server certificate, so the
                // handshake does not depend on the machine's trust store.
                using (var tcp = new TcpClient("127.0.0.1", securePort))
                using (var tls = new SslStream(tcp.GetStream(), false, (sender, cert, chain, errors) => true))
                {
                    tls.AuthenticateAsClient("localhost");
                    var connect = MqttPacket.ConnectRequest("secure1", null, null, 60).ToBytes();
                    tls.Write(connect, 0, connect.Length);
                    tls.ReadTimeout = Wait;
                    // Byte 1 of the CONNACK body is its return code; 0 means accepted.
                    Assert.AreEqual(0, MqttPacket.Read(tls).Body[1]);
                    Assert.IsTrue(connected.Task.Wait(Wait));
                    Assert.AreEqual("secure1", connected.Task.Result.ClientId);
                }
            }
            finally
            {
                // Stopped in finally, so the extra listener closes even when an assertion fails.
                secureBroker.Stop();
            }
        }
    }
}

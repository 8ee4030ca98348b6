namespace ObdaLor.Tests.Networking
{
    using System;
    using System.Collections.Concurrent;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using App.Networking;
    using NUnit.Framework;

    [TestFixture]
    public class ConnectionManagerTest
    {
        private ConnectionManager manager;
        private BlockingCollection<string> reports;
        private int port;

        [SetUp]
        public void SetUp()
        {
            manager = new ConnectionManager();
            reports = new BlockingCollection<string>();
            // All three events go into one queue, so a test sees them in the order the manager
            // raised them, across every client.
            manager.ConnectionStatus += (id, code, text) => reports.Add("status " + id);
            manager.DataIn += (id, data, eol) => reports.Add("data " + id + " " + Encoding.ASCII.GetString(data) + " " + eol);
            manager.Disconnected += id => reports.Add("disconnected " + id);
            // Port 0 lets the system pick a free port. Start returns the port actually bound,
            // which is the one Connect dials.
            port = manager.Start("127.0.0.1", 0);
        }

        [TearDown]
        public void TearDown()
        {
            manager.Stop();
        }

        private string Next()
        {
            string report;
            // Waits at most 5000 ms, so a missing event fails the test rather than hanging it.
            Assert.That(reports.TryTake(out report, 5000), Is.True, "no report within 5 s");
            return report;
        }

        private string Connect(out TcpClient client)
        {
            client = new TcpClient("127.0.0.1", port);
            string status = Next();
            Assert.That(status, Does.StartWith("status "));
            // "status " is 7 characters, so Substring(7) leaves only the connection id.
            return status.Substring(7);
        }

        [Test]
        public void TwoClients_AreToldApartByTheirIds()
        {
            TcpClient first, second;
            string firstId = Connect(out first);
            string secondId = Connect(out second);
            Assert.That(secondId, Is.Not.EqualTo(firstId));

            second.GetStream().Write(Encoding.ASCII.GetBytes("two\n"), 0, 4);
            // "two\n" ends in a newline and arrives with eol True. "one" below has none and
            // arrives with False.
            Assert.That(Next(), Is.EqualTo("data " + secondId + " two\n True"));
            first.GetStream().Write(Encoding.ASCII.GetBytes("one"), 0, 3);
            Assert.That(Next(), Is.EqualTo("data " + firstId + " one False"));

            manager.Send(firstId, Encoding.ASCII.GetBytes("back"));
            byte[] received = new byte[4];
            // Without a timeout, a reply that never comes would block the read forever.
            first.GetStream().ReadTimeout = 5000;
            Assert.That(first.GetStream().Read(received, 0, 4), Is.EqualTo(4));
            Assert.That(Encoding.ASCII.GetString(received), Is.EqualTo("back"));

            first.Close();
            Assert.That(Next(), Is.EqualTo("disconnected " + firstId));
            second.Close();
            Assert.That(Next(), Is.EqualTo("disconnected " + secondId));
        }

        [Test]
        public void StopRightAfterStart_EndsTheAcceptLoopQuietly()
        {
            // A listener closed before its accept thread waited made that thread throw, which ends a
            // program; the test host lives on, so what the threads leave unhandled is counted here.
            ConcurrentQueue<object> unhandled = new ConcurrentQueue<object>();
            UnhandledExceptionEventHandler record = (sender, args) => unhandled.Enqueue(args.ExceptionObject);
            AppDomain.CurrentDomain.UnhandledException += record;
            try
            {
                // A thousand start/stop pairs make it likely that some Stop lands before the
                // accept thread has begun waiting.
                for (int i = 0; i < 1000; i++)
                {
                    ConnectionManager quick = new ConnectionManager();
                    quick.Start("127.0.0.1", 0);
                    quick.Stop();
                }
                // Gives any late accept thread time to throw before the handler is removed.
                Thread.Sleep(500);
            }
            finally
            {
                AppDomain.CurrentDomain.UnhandledException -= record;
            }
            Assert.That(unhandled, Is.Empty);
        }

        [Test]
        public void Clone_IsRefusedWith702()
        {
            // Built with nulls. Clone has to throw code 702 without ever needing them.
            ClientConnection connection = new ClientConnection(manager, null, null, "1");

            Assert.That(Assert.Throws<SftpException>(() => connection.Clone()).GetCode(), Is.EqualTo(702));
        }
    }
}

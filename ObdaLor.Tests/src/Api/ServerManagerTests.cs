using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NUnit.Framework;
using ObdaLor.Api;
using ObdaLor.Api.Models;
using ObdaLor.Protocol;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class ServerManagerTests : ServerFixture
    {
        [Test]
        public void StartAcceptsTerminalsAndStopRefusesThem()
        {
            // Settings of the caller's own: the server listens on their address, not on the shared one.
            var settings = new TiaraSettings { Port = FreePort(), ListenAddress = IPAddress.Parse("127.0.0.2") };
            var server = new TiaraServerManager(settings);
            server.Start();
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", settings.Port).Close());
            using (var terminal = new TerminalStandIn.Terminal("start1", "127.0.0.2", settings.Port))
            {
                terminal.Start();
                Assert.IsTrue(terminal.IsConnected);
            }
            server.Stop();
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.2", settings.Port).Close());
            server.Dispose();
        }

        [Test]
        public void DeviceListShowsConnectedAndDisconnectedTerminals()
        {
            StartTerminal("list1");
            var closed = new TaskCompletionSource<object>();
            Server.DeviceConnectionClosedEvent += name => { if ((string)name == "list2") closed.TrySetResult(name); };
            StartTerminal("list2").Dispose();
            Await(closed);
            var status = Server.GetStatusAsyncTask().Result;
            Assert.IsTrue(status.Single(s => s.TerminalName == "list1").IsOnline);
            Assert.IsFalse(status.Single(s => s.TerminalName == "list2").IsOnline);
        }

        [Test]
        public void CloseTerminalDropsItsConnectionAndItsEntry()
        {
            var terminal = StartTerminal("close1");
            var closed = new TaskCompletionSource<object>();
            Server.DeviceConnectionClosedEvent += name => { if ((string)name == "close1") closed.TrySetResult(name); };
            Server.CloseTerminalAsyncTask("close1").Wait(Wait);
            Await(closed);
            Assert.IsFalse(terminal.IsConnected);
            Assert.IsFalse(Server.GetStatusAsyncTask().Result.Any(s => s.TerminalName == "close1"));
        }

        [Test]
        public void ConnectAndDisconnectRaiseTheirEvents()
        {
            var opened = new TaskCompletionSource<DeviceInfoModel>();
            var closed = new TaskCompletionSource<object>();
            Server.DeviceConnectionOpenedEvent += device => { if (device.TerminalName == "events1") opened.TrySetResult(device); };
            Server.DeviceConnectionClosedEvent += name => { if ((string)name == "events1") closed.TrySetResult(name); };
            var terminal = StartTerminal("events1");
            var info = Await(opened);
            Assert.AreEqual("127.0.0.1", info.IpAddress);
            Assert.IsTrue(info.IsOnline);
            terminal.Dispose();
            Assert.AreEqual("events1", Await(closed));
        }

        [Test]
        public void TerminalConnectingAgainIsReportedClosedOnlyWhenItsNewConnectionEnds()
        {
            var closed = new TaskCompletionSource<object>();
            Server.DeviceConnectionClosedEvent += name => { if ((string)name == "again1") closed.TrySetResult(name); };
            var firstClosed = new TaskCompletionSource<bool>();
            Link("again1").Closed += () => firstClosed.TrySetResult(true);
            var second = Link("again1");
            Await(firstClosed);
            Assert.IsFalse(closed.Task.Wait(1000), "The replaced connection was reported closed");
            second.Dispose();
            Assert.AreEqual("again1", Await(closed));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NUnit.Framework;
using ObdaLor.Api;
using ObdaLor.Protocol;
using TerminalStandIn;

namespace ObdaLor.Tests.Api
{
    /// <summary>
    /// A device server on a free loopback port for the fixture, and terminal stand-ins against it.
    /// </summary>
    public abstract class ServerFixture
    {
        protected const int Wait = 5000;
        private readonly List<IDisposable> terminals = new List<IDisposable>();

        protected TiaraServerManager Server { get; private set; }
        protected int Port { get; private set; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            TiaraSettings.Instance.Port = port;
            TiaraSettings.Instance.ListenAddress = IPAddress.Loopback;
            return port;
        }

        public static T Await<T>(TaskCompletionSource<T> source)
        {
            Assert.IsTrue(source.Task.Wait(Wait), "No event within the wait");
            return source.Task.Result;
        }

        [OneTimeSetUp]
        public void StartServer()
        {
            Port = FreePort();
            Server = new TiaraServerManager(TiaraSettings.Instance);
            Server.Start();
        }

        [OneTimeTearDown]
        public void StopServer()
        {
            terminals.ForEach(t => t.Dispose());
            Server.Dispose();
        }

        protected Terminal StartTerminal(string name)
        {
            var terminal = new Terminal(name, "127.0.0.1", Port);
            terminals.Add(terminal);
            terminal.Start();
            return terminal;
        }

        protected MqttLink Link(string clientId, string userName = null, string password = null)
        {
            var link = new MqttLink("127.0.0.1", Port);
            terminals.Add(link);
            Assert.AreEqual(0, link.Connect(clientId, userName, password));
            return link;
        }
    }
}

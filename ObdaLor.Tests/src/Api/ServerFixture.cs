using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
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
        /// <summary>
        /// Everything started through StartTerminal or Link, disposed in StopServer.
        /// </summary>
        private readonly List<IDisposable> terminals = new List<IDisposable>();

        protected TiaraServerManager Server { get; private set; }
        protected int Port { get; private set; }

        /// <summary>
        /// Binds to port 0 so the OS picks an unused port, then frees it and writes it, with the
        /// loopback address, into the shared settings that the server constructor reads.
        /// </summary>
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
            // The port must be in the settings before the manager is built from them.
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

        /// <summary>
        /// Makes the call and returns the last argument of the first event of that name raised after it.
        /// </summary>
        protected T Reply<T>(string eventName, Action call)
        {
            var source = new TaskCompletionSource<object>();
            // The handler ignores every parameter but the last, which it boxes and passes to the
            // source. For a (sender, e) event that is e; for a one-argument event, it is that
            // argument.
            var handler = Handler(eventName, parameters => Expression.Call(Expression.Constant(source), "TrySetResult", null, Expression.Convert(parameters.Last(), typeof(object))));
            var info = typeof(TiaraServerManager).GetEvent(eventName);
            // Attached before the call, so an event raised during the call is not missed.
            info.AddEventHandler(Server, handler);
            try
            {
                call();
                // A reply whose last argument is not a T fails here with a cast exception.
                return (T)Await(source);
            }
            finally
            {
                info.RemoveEventHandler(Server, handler);
            }
        }

        /// <summary>
        /// Counts every event the server raises from now on.
        /// </summary>
        protected StrongBox<int> CountEvents()
        {
            var count = new StrongBox<int>();
            // StrongBox gives Interlocked.Increment a field to take by reference inside the
            // expression tree, and the increment stays atomic.
            var increment = typeof(Interlocked).GetMethod("Increment", new[] { typeof(int).MakeByRefType() });
            foreach (var info in typeof(TiaraServerManager).GetEvents())
            {
                // These handlers are never removed, so counting goes on until the server is
                // disposed.
                info.AddEventHandler(Server, Handler(info.Name, _ => Expression.Call(increment, Expression.Field(Expression.Constant(count), "Value"))));
            }
            return count;
        }

        private static Delegate Handler(string eventName, Func<ParameterExpression[], Expression> body)
        {
            var type = typeof(TiaraServerManager).GetEvent(eventName).EventHandlerType;
            // One parameter per parameter of the delegate's Invoke, so the lambda has exactly the
            // event's signature.
            var parameters = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            return Expression.Lambda(type, body(parameters), parameters).Compile();
        }

        protected Terminal StartTerminal(string name, string version = "1.0.0")
        {
            var terminal = new Terminal(name, "127.0.0.1", Port, version);
            // Listed before Start, so teardown disposes it even if Start throws.
            terminals.Add(terminal);
            terminal.Start();
            return terminal;
        }

        protected MqttLink Link(string clientId, string userName = null, string password = null)
        {
            var link = new MqttLink("127.0.0.1", Port);
            terminals.Add(link);
            // 0 is the accepted return code; a refused link fails the test here.
            Assert.AreEqual(0, link.Connect(clientId, userName, password));
            return link;
        }
    }
}

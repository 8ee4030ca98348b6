/*
 * Runs a WebSocket server, optionally over SSL, that publishes each incoming message to a Reactive
 * subject and sends text, binary data or files to clients chosen by terminal name. When a client
 * connects, its request path with leading slashes removed becomes its terminal name, which is
 * mapped to the connection id. Start attaches the event handlers and begins listening, Stop shuts
 * the server down and detaches them, and Dispose also completes the subject. Bootstrapper hooks
 * assembly resolution so that dependent assemblies can be loaded from resources embedded in this
 * assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading.Tasks;
using nsoftware.IPWorksWS;
using ObdaLor.Protocol.Helpers;
using ObdaLor.Protocol.Intermediates;
using ObdaLor.Protocol.Utility;
using ObdaLor.Protocol.WebSocket;
using Trace = ObdaLor.Protocol.Utility.Trace;
using TraceLevel = ObdaLor.Protocol.Utility.TraceLevel;

namespace ObdaLor.Protocol
{
    public class TiaraWebSocketServer : IDisposable
    {
        /// <summary>
        /// Subfolder name that is combined with the application base directory to build
        /// resourceFolder.
        /// </summary>
        private const string DataFolder = "www";
        /// <summary>
        /// Stays null if reading the base directory throws AppDomainUnloadedException.
        /// </summary>
        private readonly string resourceFolder;
        private readonly Wsserver webSocketServer;
        private readonly Subject<WebSocketDataModel> webSocketPublisher;
        /// <summary>
        /// Maps terminal name to connection id; entries are added or replaced only in
        /// WebSocketServerOnConnected.
        /// </summary>
        private readonly WebSocketClientCollection webSocketClients;

        /// <summary>
        /// Passes a null certificate, so SSL stays off and the given port is used as the plain
        /// listening port.
        /// </summary>
        public TiaraWebSocketServer(int port = 1884)
            : this(null, port)
        {
        }

        public TiaraWebSocketServer(ServerCertificate certificate, int sslPort = 8884)
        {
            webSocketPublisher = new Subject<WebSocketDataModel>();

            webSocketClients = new WebSocketClientCollection();

            try
            {
                resourceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFolder);
            }
            catch (AppDomainUnloadedException ex)
            {
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }

            // sslPort becomes LocalPort whether or not a certificate is supplied.
            webSocketServer = new Wsserver(KeyHelper.GetWSKey())
            {
                LocalPort = sslPort
            };

            if (certificate != null)
            {
                // Loads the certificate from the PFX file with its password; UseSSL is turned on
                // only on this path.
                webSocketServer.SSLCert = new Certificate(2, certificate.PfxFile, certificate.Password, "*");
                webSocketServer.UseSSL = true;
            }
        }

        /// <summary>
        /// Any external reference to WebSocketServer should call the bootstapper
        /// </summary>
        public static void Bootstrapper()
        {
            // Must run before any type from an embedded library is first needed, or the runtime
            // cannot find it; each call adds one more handler.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveServerAssemblies;
        }

        /// <summary>
        /// Returns the subject itself, not a read-only view; subscribers get one WebSocketDataModel
        /// per DataIn event.
        /// </summary>
        public Subject<WebSocketDataModel> GetWebSocketObservable()
        {
            return webSocketPublisher;
        }

        public void Start()
        {
            // Handlers are attached before Listening is set, so no connection can arrive without
            // being mapped to its terminal name.
            webSocketServer.OnDataIn += WebSocketServerOnDataIn;
            webSocketServer.OnConnected += WebSocketServerOnConnected;
            webSocketServer.OnWebSocketOpenRequest += WebSocketServerOnWebSocketOpenRequest;

            try
            {
                webSocketServer.Listening = true;
            }
            catch (Exception exception)
            {
                Trace.WriteLine(TraceLevel.Error,
                    String.Format("Unable To Start WebSocket Server, Exception: {0}", exception.Message));
                // The error is traced and then rethrown so the caller sees the failure; the
                // handlers stay attached.
                throw;
            }
        }

        public void Stop()
        {
            // The server is shut down before the handlers are detached.
            webSocketServer.Shutdown();
            webSocketServer.OnDataIn -= WebSocketServerOnDataIn;
            webSocketServer.OnConnected -= WebSocketServerOnConnected;
            webSocketServer.OnWebSocketOpenRequest -= WebSocketServerOnWebSocketOpenRequest;
        }

        public void Dispose()
        {
            Stop();
            // Signals completion to subscribers before the subject is disposed.
            webSocketPublisher.OnCompleted();
            webSocketPublisher.Dispose();
        }

        /// <summary>
        /// Completes synchronously. True means the text was assigned to the connection's DataToSend
        /// without throwing. False means an empty argument, an unknown terminal, a missing or
        /// closed connection, or an exception.
        /// </summary>
        public Task<bool> SendText(string data, string terminalName)
        {
            if (string.IsNullOrEmpty(data) || string.IsNullOrEmpty(terminalName))
            {
                return Task.FromResult(false);
            }

            string connectionId;
            if (webSocketClients.TryGetValue(terminalName, out connectionId))
            {
                var wsConnection = webSocketServer.Connections[connectionId];
                if (wsConnection == null || !wsConnection.Connected)
                {
                    return Task.FromResult(false);
                }
                try
                {
                    wsConnection.DataToSend = data;
                    return Task.FromResult(true);
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(TraceLevel.Error, exception.Message);
                    return Task.FromResult(false);
                }
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Unlike SendText and SendBinary, this does not check that the connection exists or is
        /// connected; any failure shows up only as a caught exception.
        /// </summary>
        public Task<bool> SendFile(string filename, string terminalName)
        {
            if (!File.Exists(filename) || string.IsNullOrEmpty(terminalName))
            {
                return Task.FromResult(false);
            }

            string connectionId;
            if (webSocketClients.TryGetValue(terminalName, out connectionId))
            {
                try
                {
                    webSocketServer.SendFile(connectionId, filename);
                    return Task.FromResult(true);

                }
                catch (Exception exception)
                {
                    Trace.WriteLine(TraceLevel.Error, exception.Message);
                    return Task.FromResult(false);
                }
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Same checks and results as SendText, but the bytes go through DataToSendB; a null or
        /// zero-length array returns false.
        /// </summary>
        public Task<bool> SendBinary(byte[] data, string terminalName)
        {
            if ((data == null || data.Length == 0) || string.IsNullOrEmpty(terminalName))
            {
                return Task.FromResult(false);
            }

            string connectionId;
            if (webSocketClients.TryGetValue(terminalName, out connectionId))
            {
                var wsConnection = webSocketServer.Connections[connectionId];
                if (wsConnection == null || !wsConnection.Connected)
                {
                    return Task.FromResult(false);
                }
                try
                {
                    wsConnection.DataToSendB = data;
                    return Task.FromResult(true);
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(TraceLevel.Error, exception.Message);
                    return Task.FromResult(false);
                }
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Returns -1 for an empty name, an unknown terminal or a missing or closed connection;
        /// otherwise returns the connection's BytesSent.
        /// </summary>
        public Task<int> GetBytesSent(string terminalName)
        {
            if (string.IsNullOrEmpty(terminalName))
            {
                return Task.FromResult(-1);
            }

            string connectionId;
            if (webSocketClients.TryGetValue(terminalName, out connectionId))
            {
                var wsConnection = webSocketServer.Connections[connectionId];
                if (wsConnection == null || !wsConnection.Connected)
                {
                    return Task.FromResult(-1);
                }

                return Task.FromResult(wsConnection.BytesSent);
            }

            return Task.FromResult(-1);
        }


        private static Assembly ResolveServerAssemblies(object sender, ResolveEventArgs args)
        {
            var dllName =
                new AssemblyName(args.Name).Name + ".dll";

            var resourceName = "ObdaLor.Protocol.Libs." + dllName;
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null) return null;
                var assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        private void WebSocketServerOnWebSocketOpenRequest(object sender, WsserverWebSocketOpenRequestEventArgs wsserverWebSocketOpenRequestEventArgs)
        {
        }

        /// <summary>
        /// The model carries only the data format and payload, not the connection id or terminal
        /// name.
        /// </summary>
        private void WebSocketServerOnDataIn(object sender, WsserverDataInEventArgs wsserverDataInEventArgs)
        {
            try
            {
                webSocketPublisher.OnNext(new WebSocketDataModel(wsserverDataInEventArgs.DataFormat,
                        wsserverDataInEventArgs.Text, wsserverDataInEventArgs.TextB));
            }
            catch (Exception ex)
            {
                // Exceptions thrown by subscribers during OnNext are traced here, so they do not
                // reach the server's event dispatch.
                Trace.WriteLine(TraceLevel.Error, ex.Message);
            }
        }

        private void WebSocketServerOnConnected(object sender, WsserverConnectedEventArgs wsserverConnectedEventArgs)
        {
            string terminalName = GetTerminalName(wsserverConnectedEventArgs.ConnectionId);
            var connectionId = wsserverConnectedEventArgs.ConnectionId;

            // For a duplicate name the latest connection wins, and clients with no path all share
            // the empty name.
            if (webSocketClients.ContainsKey(terminalName))
            {
                webSocketClients.Remove(terminalName);
            }

            webSocketClients.Add(terminalName, connectionId);
        }

        /// <summary>
        /// Example: "/pump3" gives "pump3" and "//a/b" gives "a/b"; a query string is kept as-is,
        /// and a null or empty URI gives an empty string.
        /// </summary>
        private string GetTerminalName(string connectionId)
        {
            var url = webSocketServer.Connections[connectionId].RequestURI;

            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            return url.TrimStart('/');
        }
    }
}

/*
 * A TCP listener accepts clients on a background thread. It asks RaiseConnectionRequest whether to
 * keep each one, wraps each kept socket through CreateClient under a new numeric id in
 * Connections, and starts it, passing SSLCert only when UseSSL is set. SetState(1) checks the
 * certificate, binds and starts the accept thread. SetState(3) stops the listener, which ends that
 * thread. The interfaces list the callbacks that server, forwarding and client owners receive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace CertificateSelector {
	internal abstract class ServerInfo {
		protected int defaultTimeout = 60;

		/// <summary>The timeout, in seconds, given to the connections the server makes.</summary>
		public int GetDefaultTimeout() {
			return defaultTimeout;
		}
	}

	/// <summary>The ids of the connections whose WebSocket is open.</summary>
	internal sealed class ConnectionIdList {
		private readonly List<string> ids = new List<string>();

		public void Add(string id) { lock (ids) ids.Add(id); }
		public bool Contains(string id) { lock (ids) return ids.Contains(id); }
		public void Remove(string id) { lock (ids) ids.Remove(id); }
	}

	/// <summary>
	/// A TCP server: listens on LocalHost:LocalPort, accepts each client into a connection made by
	/// CreateClient, keyed by a new id in Connections, and runs it (over TLS when UseSSL is set).
	/// </summary>
	internal abstract class SocketServer : ServerInfo {
		/// <summary>Receive buffer size given to each new connection.</summary>
		protected internal int ReceiveBufferSize = 16384;
		protected internal ConnectionIdList OpenConnectionIds = new ConnectionIdList();
		protected internal Hashtable Connections = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Starts at 3, so a new server counts as stopped; SetState acts only on 1 and 3, and any
		/// other value does nothing.
		/// </summary>
		private int state = 3;
		private int backlog = 5;
		/// <summary>
		/// Only changed through Interlocked.Increment, so ids stay unique across threads; the first
		/// accepted client gets "1".
		/// </summary>
		private int lastId;
		private TcpListener listener;

		public string LocalHost = "";
		public int LocalPort;
		public bool UseSSL;
		public X509Certificate2 SSLCert;

		public SocketServer(object owner, object context) {}

		public void SetDefaultTimeout(int seconds) {
			defaultTimeout = seconds;
		}

		/// <summary>Listen backlog; 0 for the system's maximum.</summary>
		public void SetBacklog(int size) {
			backlog = size;
		}

		public string GetLocalHost() {
			return LocalHost;
		}

		public int GetState() {
			return state;
		}

		/// <summary>1 starts listening, 3 stops.</summary>
		public void SetState(int newState) {
			if (newState == 1 && state != 1) {
				if (UseSSL && (SSLCert == null || !SSLCert.HasPrivateKey)) throw new ErrorInfo(1501, "UseSSL needs an SSLCert with a private key.");
				// An empty LocalHost binds IPAddress.Any; a text that is not an IP address makes
				// IPAddress.Parse throw before anything is started.
				IPAddress address = string.IsNullOrEmpty(LocalHost) ? IPAddress.Any : IPAddress.Parse(LocalHost);
				listener = new TcpListener(address, LocalPort);
				try {
					// A backlog of 0 or less passes the MaxConnections enum value as the backlog
					// instead.
					listener.Start(backlog > 0 ? backlog : (int) SocketOptionName.MaxConnections);
				} catch (SocketException e) {
					throw new ErrorInfo(e, e.ErrorCode, "Cannot listen on port " + LocalPort + ": " + e.Message);
				}
				// Port 0 lets the system choose a free port, and the chosen port is written back
				// so LocalPort shows where the server really listens.
				if (LocalPort == 0) LocalPort = ((IPEndPoint) listener.LocalEndpoint).Port;
				// Set before the thread starts, so the loop's state == 1 check already holds on
				// its first pass.
				state = 1;
				Thread t = new Thread(AcceptLoop);
				t.IsBackground = true;
				// The listener is handed to the thread, so the loop keeps the instance it was
				// started with even if the field is later replaced.
				t.Start(listener);
			} else if (newState == 3 && state != 3) {
				// Set before Stop, so the accept loop, once woken, sees state 3.
				state = 3;
				listener.Stop();
			}
		}

		private void AcceptLoop(object listening) {
			TcpListener l = (TcpListener) listening;
			while (state == 1) {
				Socket socket;
				try {
					socket = l.AcceptSocket();
				} catch (Exception) {
					// Any failure to accept, including the one Stop causes in a blocked
					// AcceptSocket, ends the thread without reporting.
					return;
				}
				IPEndPoint remote = (IPEndPoint) socket.RemoteEndPoint;
				// A one-element array lets the handler veto the client; it starts as true, so
				// clients are accepted unless a handler clears it.
				bool[] accept = { true };
				RaiseConnectionRequest(remote.Address.ToString(), remote.Port, accept);
				if (!accept[0]) {
					socket.Close();
					continue;
				}
				// The id is taken only after the client is accepted, so rejected clients use no
				// id: accept, reject, accept gives "1" then "2".
				string id = Interlocked.Increment(ref lastId).ToString();
				ConnectionBase connection = CreateClient(socket, id);
				// Registered before Begin is called, so the id is already in Connections when the
				// connection starts.
				Connections[id] = connection;
				connection.Begin(UseSSL ? SSLCert : null);
			}
		}

		/// <summary>Stops listening and closes every connection.</summary>
		public void Shutdown() {
			SetState(3);
			ArrayList connections;
			// Copied under the table's lock: a connection that closes meanwhile removes itself from Connections.
			lock (Connections.SyncRoot) connections = new ArrayList(Connections.Values);
			foreach (object connection in connections) {
				ReleaseConnection(connection);
			}
		}

		/// <summary>The connection with this id, or null.</summary>
		public ConnectionBase FindConnection(object id) {
			// A null key would make the Hashtable indexer throw, so it is answered with null; an
			// unknown id also gives null.
			return id == null ? null : (ConnectionBase) Connections[id];
		}

		protected internal abstract ConnectionBase CreateClient(Socket socket, string connectionId);

		protected internal virtual string ApplySetting(ConfigReader setting) {
			// The base rejects every setting with error 101; a subclass that knows a setting must
			// override this.
			throw new ErrorInfo(101, "Unknown configuration setting: " + setting.Name);
		}

		/// <summary>
		/// By default a connection is released by marking it disconnected through
		/// SetConnected(false, false).
		/// </summary>
		protected internal virtual void ReleaseConnection(object connection) {
			((ConnectionBase) connection).SetConnected(false, false);
		}

		/// <summary>
		/// Leaves accept[0] unchanged, so without an override every client is kept.
		/// </summary>
		protected internal virtual void RaiseConnectionRequest(string address, int port, bool[] accept) {}

		public virtual void RaiseReadyToSend(string connectionId) {}

		protected internal virtual void RaiseError(string connectionId, int errorCode, string description) {}
	}

	/// <summary>The owner of a WebSocketServer.</summary>
	internal interface ServerEventHandler {
		/// <summary>
		/// statusCode and responseHeaders are arrays so the handler can hand back the reply to the
		/// open request.
		/// </summary>
		void FireWebSocketOpenRequest(string connectionId, string requestUri, string requestHost, string requestOrigin, string[] subProtocols, string version, string extensions, int[] statusCode, string[] responseHeaders);
		void FireConnected(string connectionId);
		void FireDataIn(string connectionId, int dataFormat, byte[] data, bool isFinal);
		void FireDisconnected(string connectionId, int statusCode, string description);
		void FireConnectionRequest(string address, int port, bool[] accept);
		void FireReadyToSend(string connectionId);
		void FireError(string connectionId, int errorCode, string description);
	}

	/// <summary>The owner of a ForwardingServer. DataIn direction: 0 client to host, 1 host to client.</summary>
	internal interface ForwardingEventHandler {
		void FireWebSocketOpenRequest(string connectionId, string requestUri, string requestHost, string requestOrigin, string[] subProtocols, string version, string extensions, int[] statusCode, string[] responseHeaders, string[] forwardHosts, int[] forwardPorts);
		void FireConnected(string connectionId);
		void FireDataIn(string connectionId, byte[] data, int direction);
		void FireDisconnected(string connectionId, int statusCode, string description);
		void FireConnectionRequest(string address, int port, bool[] accept);
		void FireError(string connectionId, int errorCode, string description);
	}

	/// <summary>The owner of a WebSocket client connection.</summary>
	internal interface WebSocketEventSink {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDataIn(int dataFormat, byte[] data, bool isFinal);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireHeader(string field, string value);
		void FireReadyToSend();
		/// <summary>
		/// retry is a one-element array the handler sets to say whether the redirect is followed.
		/// </summary>
		void FireRedirect(string location, bool[] retry);
		void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
	}
}

using System;
using System.Security.Cryptography.X509Certificates;
using CertificateSelector;

namespace nsoftware.IPWorksWS {
	/// <summary>
	/// A certificate with its private key, taken from a store: 0 user or 1 machine store by name, 2 PFX
	/// file by path. Subject "*" (or empty) takes the first certificate that has a private key.
	/// </summary>
	public class Certificate {
		internal X509Certificate2 Cert;

		public Certificate() {}

		public Certificate(int storeType, string store, string storePassword, string subject) {
			foreach (X509Certificate2 c in StoreSession.OpenCertificates(storeType, ByteCodec.ToBytes(store), storePassword)) {
				if (c.HasPrivateKey && (string.IsNullOrEmpty(subject) || subject == "*" || c.Subject.IndexOf(subject, StringComparison.OrdinalIgnoreCase) >= 0)) {
					Cert = c;
					return;
				}
			}
			throw new IPWorksWSException(new ErrorInfo(1502, "No certificate with a private key matches '" + subject + "' in " + store));
		}
	}

	public class WsserverDataInEventArgs : EventArgs {
		internal string _ConnectionId = null;
		public string ConnectionId { get { return _ConnectionId; } }

		/// <summary>1 text, 2 binary.</summary>
		internal int _DataFormat = 0;
		public int DataFormat { get { return _DataFormat; } }

		internal byte[] _TextB = null;
		public byte[] TextB { get { return _TextB; } }

		/// <summary>The text is decoded from the bytes (UTF-8) each time it is read.</summary>
		public string Text { get { return EncodingHelper.Decode(TextB, null); } }

		/// <summary>The data ends the message.</summary>
		internal bool _EOM = false;
		public bool EOM { get { return _EOM; } }
	}

	public class WsserverConnectedEventArgs : EventArgs {
		internal string _ConnectionId = null;
		public string ConnectionId { get { return _ConnectionId; } }
	}

	/// <summary>
	/// A client asks to open a WebSocket. The handler may choose the subprotocol, refuse with another
	/// StatusCode than 101.
	/// </summary>
	public class WsserverWebSocketOpenRequestEventArgs : EventArgs {
		public string SubProtocols { get; set; }

		public int StatusCode { get; set; }
	}

	/// <summary>One client connection of a Wsserver.</summary>
	public class WSConnection {
		private readonly Wsserver server;
		private readonly string id;

		internal WSConnection(Wsserver server, string id) {
			this.server = server;
			this.id = id;
		}

		private CertificateSelector.WebSocketConnection Engine() {
			return (CertificateSelector.WebSocketConnection) server.engine.FindConnection(id);
		}

		public bool Connected { get { CertificateSelector.WebSocketConnection c = Engine(); return c != null && c.IsOpen(); } }

		/// <summary>Setting it sends the text as a message.</summary>
		public string DataToSend { set { server.Call(() => server.engine.SendText(id, value)); } }

		/// <summary>Setting it sends the bytes as a binary message.</summary>
		public byte[] DataToSendB { set { server.Call(() => Engine().SendBinary(value)); } }

		/// <summary>Bytes of the last message sent.</summary>
		public int BytesSent { get { return Engine().BytesSent; } }

		public string RequestURI { get { return Engine().RequestURI; } }
	}

	/// <summary>The connections of a Wsserver by id; null for an unknown id.</summary>
	public class WSConnectionMap {
		private readonly Wsserver server;

		internal WSConnectionMap(Wsserver server) {
			this.server = server;
		}

		public WSConnection this[string connectionId] {
			get { return server.engine.FindConnection(connectionId) == null ? null : new WSConnection(server, connectionId); }
		}
	}

	/// <summary>A WebSocket server (ws:, or wss: with UseSSL and SSLCert).</summary>
	public class Wsserver : ServerEventHandler {
		internal readonly WebSocketServer engine;
		private Certificate sslCert = new Certificate();

		public Wsserver(string runtimeLicense) {
			engine = new WebSocketServer(this, null);
			Connections = new WSConnectionMap(this);
		}

		public event EventHandler<WsserverConnectedEventArgs> OnConnected;
		public event EventHandler<WsserverDataInEventArgs> OnDataIn;
		public event EventHandler<WsserverWebSocketOpenRequestEventArgs> OnWebSocketOpenRequest;

		public string LocalHost { get { return engine.LocalHost; } set { engine.LocalHost = value; } }

		/// <summary>Port to listen on; 0 picks a free one, read back once listening.</summary>
		public int LocalPort { get { return engine.LocalPort; } set { engine.LocalPort = value; } }

		public Certificate SSLCert { get { return sslCert; } set { sslCert = value; engine.SSLCert = value == null ? null : value.Cert; } }

		public bool UseSSL { get { return engine.UseSSL; } set { engine.UseSSL = value; } }

		public bool Listening { get { return engine.IsRunning(); } set { Call(() => engine.SetAcceptMode(value)); } }

		public WSConnectionMap Connections { get; private set; }

		/// <summary>Reads ("Name") or sets ("Name=Value") a setting such as MaxFrameSize or BufferMessage.</summary>
		public string Config(string configurationString) {
			string result = null;
			Call(() => result = engine.ApplySetting(new ConfigReader(configurationString)));
			return result;
		}

		public void SendFile(string connectionId, string fileName) {
			Call(() => engine.SendFile(connectionId, fileName));
		}

		/// <summary>Closes the connection with a close handshake.</summary>
		public void Disconnect(string connectionId) {
			Call(() => engine.CloseConnection(connectionId));
		}

		/// <summary>Stops listening and closes every connection.</summary>
		public void Shutdown() {
			engine.Shutdown();
		}

		internal void Call(Action action) {
			try {
				action();
			} catch (ErrorInfo e) {
				throw new IPWorksWSException(e);
			}
		}

		void ServerEventHandler.FireWebSocketOpenRequest(string connectionId, string requestUri, string requestHost, string requestOrigin, string[] subProtocols, string version, string extensions, int[] statusCode, string[] responseHeaders) {
			WsserverWebSocketOpenRequestEventArgs e = new WsserverWebSocketOpenRequestEventArgs { SubProtocols = subProtocols[0], StatusCode = statusCode[0] };
			if (OnWebSocketOpenRequest != null) OnWebSocketOpenRequest(this, e);
			subProtocols[0] = e.SubProtocols;
			statusCode[0] = e.StatusCode;
		}

		void ServerEventHandler.FireConnected(string connectionId) {
			if (OnConnected != null) OnConnected(this, new WsserverConnectedEventArgs { _ConnectionId = connectionId });
		}

		void ServerEventHandler.FireDataIn(string connectionId, int dataFormat, byte[] data, bool isFinal) {
			if (OnDataIn != null) OnDataIn(this, new WsserverDataInEventArgs { _ConnectionId = connectionId, _DataFormat = dataFormat, _TextB = data, _EOM = isFinal });
		}

		void ServerEventHandler.FireDisconnected(string connectionId, int statusCode, string description) {}
		void ServerEventHandler.FireConnectionRequest(string address, int port, bool[] accept) {}
		void ServerEventHandler.FireReadyToSend(string connectionId) {}
		void ServerEventHandler.FireError(string connectionId, int errorCode, string description) {}
	}
}

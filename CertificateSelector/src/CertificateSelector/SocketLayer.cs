using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace CertificateSelector {
	/// <summary>Timeout (seconds) of the blocking operations of a connection; 0 means non-blocking.</summary>
	internal abstract class SocketOperations {
		protected int timeout = 60;

		public int GetTimeout() {
			return timeout;
		}
	}

	internal abstract class NetworkConnection : SocketOperations {
		/// <summary>The empty end-of-line marker: data is delivered raw, as it arrives.</summary>
		internal static byte[] EmptyEndOfLine = new byte[0];

		/// <summary>The sync root shared by the connections of one component.</summary>
		protected internal object SyncRoot;

		private DateTime operationStart = DateTime.UtcNow;

		protected void StartOperation() {
			operationStart = DateTime.UtcNow;
		}

		/// <summary>Throws once the current operation has run longer than the timeout.</summary>
		public void CheckTimeout() {
			if (timeout > 0 && (DateTime.UtcNow - operationStart).TotalSeconds > timeout) {
				throw new ErrorInfo(301, "Timeout.");
			}
		}
	}

	/// <summary>
	/// One TCP connection, accepted or outgoing, optionally over TLS. A background thread reads it and
	/// hands the data to ReceiveData; OnClose tells when the socket has closed, NotifyError when it
	/// failed.
	/// </summary>
	internal abstract class ConnectionBase : NetworkConnection {
		private Socket socket;
		private Stream stream;
		private readonly object sendLock = new object();
		private readonly object gate = new object();
		private bool acceptData = true;
		private bool open;
		private bool useTls;
		private string remoteHost = "";
		private int remotePort;
		private string localHost = "";
		private int bufferSize = 16384;
		private byte[] pending;

		public ConnectionBase(object owner, object context) {
			SyncRoot = context ?? new object();
		}

		public ConnectionBase(object owner, Socket accepted, object context) : this(owner, context) {
			socket = accepted;
			socket.SendTimeout = timeout * 1000;
			stream = new NetworkStream(accepted, true);
			open = true;
		}

		/// <summary>The socket is connected.</summary>
		public bool IsSocketConnected() {
			return open;
		}

		/// <summary>The sync root of this connection.</summary>
		public object GetSyncRoot() {
			return SyncRoot;
		}

		public void SetRemoteHost(string host) { remoteHost = host; }
		public void SetRemotePort(int port) { remotePort = port; }
		/// <summary>Local address an outgoing connection binds to; empty for any.</summary>
		public void SetLocalHost(string host) { localHost = host; }
		/// <summary>End-of-line marker; only the empty one is used: data is delivered raw, as it arrives.</summary>
		public void SetEndOfLine(byte[] marker) {}
		/// <summary>Whether an outgoing connection runs TLS.</summary>
		public void SetUseTls(bool tls) { useTls = tls; }
		/// <summary>Size of the receive buffer.</summary>
		public void SetBufferSize(int size) { bufferSize = size; }

		/// <summary>Sets the timeout of this connection, in seconds.</summary>
		public virtual void SetTimeout(int seconds) {
			timeout = seconds;
		}

		/// <summary>Pauses (false) or resumes (true) the delivery of received data.</summary>
		public void SetAcceptData(bool accept) {
			lock (gate) {
				acceptData = accept;
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Stops delivering received data, before the connection is torn down.</summary>
		public void StopAcceptingData() {
			SetAcceptData(false);
		}

		/// <summary>
		/// connect true: connects to the remote host and port (TLS if set) and, when receive is true,
		/// starts reading. connect false: closes the socket.
		/// </summary>
		public void SetConnected(bool receive, bool connect) {
			if (!connect) {
				lock (gate) {
					open = false;
					Monitor.PulseAll(gate);
				}
				if (stream != null) stream.Close();
				if (socket != null) socket.Close();
				return;
			}
			if (open) throw new ErrorInfo(104, "Already connected.");
			IPAddress[] addresses = Dns.GetHostAddresses(remoteHost);
			if (addresses.Length == 0) throw new ErrorInfo(11001, "Host not found: " + remoteHost);
			socket = new Socket(addresses[0].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			try {
				if (!string.IsNullOrEmpty(localHost)) socket.Bind(new IPEndPoint(IPAddress.Parse(localHost), 0));
				IAsyncResult ar = socket.BeginConnect(addresses[0], remotePort, null, null);
				if (!ar.AsyncWaitHandle.WaitOne(timeout > 0 ? timeout * 1000 : Timeout.Infinite)) throw new ErrorInfo(301, "Timeout while connecting to " + remoteHost + ".");
				socket.EndConnect(ar);
				socket.SendTimeout = timeout * 1000;
				stream = new NetworkStream(socket, true);
				if (useTls) {
					SslStream ssl = new SslStream(stream, false);
					ssl.AuthenticateAsClient(remoteHost);
					stream = ssl;
				}
			} catch (Exception) {
				socket.Close();
				throw;
			}
			open = true;
			if (receive) Begin(null);
		}

		/// <summary>
		/// Starts the receive thread: a TLS handshake as server first when a certificate is given,
		/// then the pending bytes, then what the socket reads.
		/// </summary>
		internal void Begin(X509Certificate serverCertificate) {
			Thread t = new Thread(() => ReceiveLoop(serverCertificate));
			t.IsBackground = true;
			t.Start();
		}

		/// <summary>Starts receiving with delivery paused or not, handing over the bytes already read.</summary>
		protected void BeginReceiving(bool accept, byte[] alreadyRead) {
			SetAcceptData(accept);
			pending = alreadyRead;
			socket.ReceiveTimeout = 0;
			Begin(null);
		}

		/// <summary>Reads what the socket has, waiting at most the timeout; 0 when it closed.</summary>
		protected int ReadSome(byte[] buffer) {
			socket.ReceiveTimeout = timeout * 1000;
			return stream.Read(buffer, 0, buffer.Length);
		}

		private void ReceiveLoop(X509Certificate serverCertificate) {
			int code = 0;
			string description = "";
			try {
				if (serverCertificate != null) {
					SslStream ssl = new SslStream(stream, false);
					ssl.AuthenticateAsServer(serverCertificate, false, SslProtocols.Tls12, false);
					stream = ssl;
				}
				if (pending != null && pending.Length > 0) Deliver(pending);
				byte[] buffer = new byte[bufferSize];
				int n;
				while (open && (n = stream.Read(buffer, 0, buffer.Length)) > 0) {
					byte[] chunk = new byte[n];
					Buffer.BlockCopy(buffer, 0, chunk, 0, n);
					Deliver(chunk);
				}
			} catch (Exception e) {
				if (open) {
					SocketException se = (e as SocketException) ?? (e.InnerException as SocketException);
					code = se != null ? se.ErrorCode : 0;
					description = e.Message;
					NotifyError(code, description);
				}
			}
			SetConnected(false, false);
			OnClose(code, description);
		}

		private void Deliver(byte[] data) {
			lock (gate) {
				while (!acceptData && open) Monitor.Wait(gate, 100);
			}
			ReceiveData(data, false);
		}

		/// <summary>Writes the bytes, blocking at most the timeout; mode 1 flushes after writing.</summary>
		public void Write(byte[] data, int mode) {
			if (!open) throw new ErrorInfo(1117, "Not connected.");
			StartOperation();
			lock (sendLock) {
				stream.Write(data, 0, data.Length);
				if (mode == 1) stream.Flush();
			}
		}

		/// <summary>Lets other threads run while waiting for socket events.</summary>
		public void DoEvents() {
			Thread.Sleep(1);
		}

		/// <summary>Reports an error raised while handling received data.</summary>
		public void ReportError(Exception e) {
			ErrorInfo info = e as ErrorInfo;
			NotifyError(info != null ? info.Code : 0, e.Message);
		}

		/// <summary>Data read from the socket.</summary>
		public virtual void ReceiveData(byte[] data, bool isLine) {}

		/// <summary>The socket has closed.</summary>
		public virtual void OnClose(int code, string description) {}

		public virtual void NotifyError(int code, string description) {}
	}
}

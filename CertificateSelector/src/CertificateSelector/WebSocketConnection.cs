/*
 * Holds the server side of one WebSocket connection. Incoming socket bytes pile up in inBuffer
 * through ReceiveData. Handshake runs on each arrival until the upgrade request is complete. Once
 * the connection is open, ReadFrames parses frames with the single reusable inFrame and hands
 * data, upgrade requests and events to the owning server. Outgoing frames are written under
 * SyncRoot so a message's frames stay together. Each close path ends in CloseWithReason, which
 * closeLock limits to one run.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CertificateSelector {
	/// <summary>
	/// Server side of a WebSocket connection: reads the client's HTTP upgrade request, answers it
	/// (101 with Sec-WebSocket-Accept, or the status the owner chose), then exchanges frames. Client
	/// frames must be masked and within MaxFrameSize; pings get pongs; a close frame is answered and
	/// ends the connection with its code. state: 0 handshake, 1 open, 2 closing, 3 closed.
	/// </summary>
	internal class WebSocketConnection : ConnectionBase, ICloneable {
		private const int MaxRequestSize = 16384;
		protected internal WebSocketServer server;
		protected internal string connectionId;
		private int state;
		private readonly ByteQueue inBuffer = new ByteQueue();
		private readonly WebSocketFrame inFrame = new WebSocketFrame();
		private readonly object closeLock = new object();
		private int closeCode = 1000;
		private string closeReason = "";
		private Timer closeTimer;

		public WebSocketConnection(WebSocketServer server, Socket socket, string connectionId) : base(server, socket, null) {
			this.server = server;
			this.connectionId = connectionId;
			inFrame.RequireMask = true;
		}

		public string RequestURI { get; private set; }

		public int BytesSent { get; private set; }

		/// <summary>The WebSocket is open.</summary>
		public bool IsOpen() {
			return state == 1;
		}

		/// <summary>Sends a text message.</summary>
		public void SendText(string text) {
			Send(1, Encoding.UTF8.GetBytes(text));
		}

		/// <summary>Sends a binary message.</summary>
		public void SendBinary(byte[] data) {
			Send(2, data);
		}

		/// <summary>Sends the content of a file as a binary message.</summary>
		public void SendFile(string fileName) {
			Send(2, File.ReadAllBytes(fileName));
		}

		private void Send(int opcode, byte[] data) {
			if (state != 1) throw new ErrorInfo(1117, "Action impossible while not connected.");
			// BytesSent stays 0 if SendFrame throws, and becomes the payload length only after
			// every frame has been written.
			BytesSent = 0;
			SendFrame(new WebSocketFrame(13, opcode, false, data, 0, data.Length, server.GetMaxFrameSize()));
			BytesSent = data.Length;
		}

		private void SendFrame(WebSocketFrame frame) {
			lock (SyncRoot) {
				Write(frame.Serialize(), 1);
				// Payloads larger than the server's maximum frame size come back as a first frame
				// plus continuations, and holding the lock keeps a concurrent send or pong from
				// landing between them.
				for (int i = 0; i < frame.ContinuationCount(); i++) Write(frame.Continuation(i).Serialize(), 1);
			}
		}

		/// <summary>
		/// Starts the close handshake: -1 means 1000 and an empty reason the code's standard text. With
		/// wait and WaitForCloseResponse the socket stays open for the client's reply (at most the
		/// timeout); otherwise it closes at once.
		/// </summary>
		public void Close(int code, string reason, bool wait) {
			if (state != 1) return;
			// Example: Close(-1, null, true) sends code 1000 with CloseText(1000) as the reason.
			closeCode = code < 0 ? 1000 : code;
			closeReason = string.IsNullOrEmpty(reason) ? WebSocketFrame.CloseText(closeCode) : reason;
			state = 2;
			try {
				SendFrame(WebSocketFrame.CloseFrame(13, closeCode, closeReason, false));
			} catch (Exception) {
				// If the close frame could not be written, no reply can be expected, so the socket
				// closes at once.
				wait = false;
			}
			if (wait && server.GetWaitForCloseResponse()) {
				// The timer fires only once, after timeout seconds, or after 60 seconds when
				// timeout is zero or negative. A close reply that arrives first ends the
				// connection in ReadFrames, which disposes the timer.
				closeTimer = new Timer(_ => CloseWithReason(closeCode, closeReason), null, (timeout > 0 ? timeout : 60) * 1000, Timeout.Infinite);
			} else {
				CloseWithReason(closeCode, closeReason);
			}
		}

		/// <summary>Closes the socket and reports the connection gone, once.</summary>
		public virtual void CloseWithReason(int code, string reason) {
			// The timer thread, a socket close and a close reply can all get here, so the check
			// and the set of state 3 happen under one lock.
			lock (closeLock) {
				if (state == 3) return;
				state = 3;
			}
			if (closeTimer != null) closeTimer.Dispose();
			SetConnected(false, false);
			server.HandleDisconnected(connectionId, code, reason);
		}

		protected internal virtual void EstablishForwardConnection() {
			server.RaiseConnected(connectionId);
		}

		protected internal virtual void ForwardOpenRequest(string requestUri, string requestHost, string requestOrigin, string[] subProtocols, string version, string extensions, int[] statusCode, string[] responseHeaders) {
			server.RaiseOpenRequest(connectionId, requestUri, requestHost, requestOrigin, subProtocols, version, extensions, statusCode, responseHeaders);
		}

		public virtual void ForwardDataToHost(int dataFormat, byte[] data, bool isFinal) {
			server.RaiseDataIn(connectionId, dataFormat, data, isFinal);
		}

		public object Clone() {
			throw new ErrorInfo(702, "Clone is not supported by Connection.");
		}

		public override void ReceiveData(byte[] data, bool isLine) {
			// After a close, any bytes that still arrive are dropped.
			if (state == 3) return;
			inBuffer.Append(data);
			try {
				if (state == 0 && !Handshake()) return;
				ReadFrames();
			} catch (ErrorInfo e) {
				server.RaiseError(connectionId, e.Code, e.Message);
				// Before the upgrade, no frame can be sent, so the socket closes directly. After
				// it, a close frame goes out carrying the error code if it lies in 1000–1011, and
				// 1011 otherwise; for example error 1117 is sent as 1011.
				if (state == 0) CloseWithReason(e.Code, e.Message);
				else Close(e.Code >= 1000 && e.Code < 1012 ? e.Code : 1011, e.Message, false);
			}
		}

		public override void OnClose(int code, string description) {
			// State 2 means this side sent a close frame, so its own code is reported. Any other
			// drop is reported as 1006, the code for a connection lost without a close frame.
			if (state == 2) CloseWithReason(closeCode, closeReason);
			else CloseWithReason(1006, WebSocketFrame.CloseText(1006));
		}

		public override void NotifyError(int code, string description) {
			server.RaiseError(connectionId, code, description);
		}

		/// <summary>Handles the upgrade request once it is complete; true when the WebSocket opened.</summary>
		private bool Handshake() {
			byte[] all = inBuffer.ToArray();
			// ASCII decoding maps each byte to one char, so the index of the blank line is also a
			// byte offset into inBuffer.
			string head = Encoding.ASCII.GetString(all);
			int end = head.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			if (end < 0) {
				if (all.Length > MaxRequestSize) Refuse(400, "Bad Request", "");
				return false;
			}
			// Frame bytes sent right behind the request stay in inBuffer, and ReadFrames handles
			// them in the same call.
			inBuffer.Remove(0, end + 4);
			ArrayList headers = new ArrayList();
			string[] request = HttpHeaders.Parse(head.Substring(0, end), headers).Split(' ');
			string version = Value(headers, "Sec-WebSocket-Version");
			string key = Value(headers, "Sec-WebSocket-Key");
			// The Upgrade and Connection checks are case-insensitive substring matches. A missing
			// header reads as "" and fails them.
			if (request.Length != 3 || request[0] != "GET" || Value(headers, "Upgrade").ToLower().IndexOf("websocket") < 0
				|| Value(headers, "Connection").ToLower().IndexOf("upgrade") < 0 || key.Length == 0) {
				Refuse(400, "Bad Request", "");
				return false;
			}
			if (version != "13") {
				Refuse(426, "Upgrade Required", "Sec-WebSocket-Version: 13\r\n");
				return false;
			}
			string requested = Value(headers, "Sec-WebSocket-Protocol");
			// Only the first subprotocol the client offers is passed on. The owner may replace it,
			// and an empty value leaves the Sec-WebSocket-Protocol header out of the reply.
			string[] subProtocols = { requested.Split(',')[0].Trim() };
			// These one-element arrays act as out parameters: the owner's handler may overwrite
			// the status and add raw header lines.
			int[] statusCode = { 101 };
			string[] responseHeaders = { "" };
			ForwardOpenRequest(request[1], Value(headers, "Host"), Value(headers, "Origin"), subProtocols, version, Value(headers, "Sec-WebSocket-Extensions"), statusCode, responseHeaders);
			// Example: "X-A: 1\r\n\r\n" becomes "X-A: 1\r\n", so the reply's blank line stays the
			// only one.
			string extra = string.IsNullOrEmpty(responseHeaders[0]) ? "" : responseHeaders[0].TrimEnd('\r', '\n') + "\r\n";
			if (statusCode[0] != 101) {
				Refuse(statusCode[0], "Refused", extra);
				return false;
			}
			// The client key plus the fixed suffix from the WebSocket standard is hashed and
			// Base64-encoded.
			string accept = ByteCodec.Base64(ByteCodec.Hash(7, ByteCodec.AsciiBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
			string reply = "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n"
				+ (string.IsNullOrEmpty(subProtocols[0]) ? "" : "Sec-WebSocket-Protocol: " + subProtocols[0] + "\r\n") + extra + "\r\n";
			Write(Encoding.ASCII.GetBytes(reply), 1);
			RequestURI = request[1];
			inFrame.MaxPayload = server.GetMaxFrameSize();
			state = 1;
			EstablishForwardConnection();
			// The connected handler may already have closed the connection. In that case no
			// ready-to-send event is raised, and false stops frame reading.
			if (IsOpen()) server.RaiseReadyToSend(connectionId);
			return IsOpen();
		}

		private static string Value(ArrayList headers, string name) {
			HttpHeader header = HttpHeaders.Find(headers, name);
			return header == null ? "" : header.Value();
		}

		private void Refuse(int status, string text, string headers) {
			try {
				Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + text + "\r\n" + headers + "Content-Length: 0\r\nConnection: close\r\n\r\n"), 1);
			} catch (Exception) {
			}
			CloseWithReason(status, text);
		}

		private void ReadFrames() {
			int read;
			do {
				// Parse returns how many bytes it consumed, and those are removed from inBuffer
				// before the next parse.
				read = inFrame.Parse(inBuffer.ToArray(), 0);
				inBuffer.Remove(0, read);
				// A frame that is neither complete nor a usable fragment needs more bytes, which a
				// later ReceiveData supplies.
				if (!(inFrame.IsComplete() || inFrame.IsFragment())) break;
				// With message buffering on, fragments keep gathering in inFrame until the whole
				// message is complete.
				if (!inFrame.IsComplete() && server.GetBufferMessage()) continue;
				switch (inFrame.Opcode()) {
					case 9:
						byte[] ping = inFrame.Payload();
						// A pong echoes the ping's payload, written under SyncRoot so it cannot
						// split a message being sent.
						lock (SyncRoot) Write(new WebSocketFrame(13, 10, false, ping, 0, ping.Length, -1).Serialize(), 1);
						break;
					case 10:
						break;
					case 8:
						// A close frame while in state 2 is the reply to this side's close, so the
						// connection ends with the code this side sent.
						if (state == 2) {
							CloseWithReason(closeCode, closeReason);
							return;
						}
						byte[] payload = inFrame.Payload();
						// Example: payload 03 E8 gives code 1000. An empty payload gives 1005,
						// which is answered as 1000 because 1005 may not be sent on the wire.
						int code = payload.Length >= 2 ? (int) WebSocketFrame.ReadBigEndian(payload, 0, 2) : 1005;
						string reason = payload.Length > 2 ? ByteCodec.ToText(payload, 2, payload.Length - 2) : WebSocketFrame.CloseText(code);
						state = 2;
						try {
							SendFrame(WebSocketFrame.CloseFrame(13, code == 1005 ? 1000 : code, reason, false));
						} catch (Exception) {
						}
						CloseWithReason(code, reason);
						return;
					default:
						// Data frames pass on the whole payload once complete, or else only the
						// current fragment with isFinal false.
						ForwardDataToHost(inFrame.Opcode(), inFrame.IsComplete() ? inFrame.Payload() : inFrame.Fragment(), inFrame.IsComplete());
						break;
				}
				// ResetFragment keeps the unfinished message's state so later fragments continue
				// it.
				if (inFrame.IsComplete()) inFrame.Reset();
				else inFrame.ResetFragment();
			} while (read > 0 && inBuffer.Count() > 0 && state != 3);
		}
	}
}

using System;
using System.Collections;
using System.Text;

namespace CertificateSelector {
	/// <summary>
	/// An HTTP client over ConnectionBase: parses the URL, connects (TLS for the secure scheme),
	/// sends the request with the headers WriteHandshakeHeaders adds, reads the status line and the
	/// headers of the reply, then can hand the connection over to raw data (BeginRawData).
	/// </summary>
	internal abstract class HttpClientBase : ConnectionBase {
		/// <summary>Plain scheme names and the secure one.</summary>
		protected internal string PlainScheme = "HTTP", AltPlainScheme = "HTTP", SecureScheme = "HTTPS";
		/// <summary>Headers of the last reply (HttpHeader).</summary>
		protected internal ArrayList ReplyHeaders = new ArrayList();
		protected internal OwnerContext Context = new OwnerContext();
		private int minorVersion = 1;
		private bool keepOpen;
		private string url = "";
		private string statusLine = "";
		private byte[] transferred = new byte[0];
		private byte[] rest = new byte[0];
		private bool replyDone;
		private readonly ByteQueue replyBuffer = new ByteQueue();

		public HttpClientBase(object owner, object context) : base(owner, context) {}

		/// <summary>HTTP minor version of the request (1 for HTTP/1.1).</summary>
		public void SetMinorVersion(int version) { minorVersion = version; }

		/// <summary>Keeps the connection open after the reply.</summary>
		public void SetKeepOpen(bool open) { keepOpen = open; }

		public string GetUrl() { return url; }

		public void SetUrl(string value) { url = value; }

		/// <summary>Status line of the last reply.</summary>
		public string GetStatusLine() { return statusLine; }

		/// <summary>Raw bytes of the last reply's head.</summary>
		public byte[] GetTransferredData() { return transferred; }

		/// <summary>Bytes received after the reply's head.</summary>
		public byte[] GetRemainder() { return rest; }

		/// <summary>Status code token of a status line.</summary>
		public string StatusCodeToken(string line) {
			string[] parts = line.Split(new[] { ' ' }, 3);
			return parts.Length > 1 ? parts[1] : "";
		}

		/// <summary>Reason phrase of a status line.</summary>
		public string ReasonPhrase(string line) {
			string[] parts = line.Split(new[] { ' ' }, 3);
			return parts.Length > 2 ? parts[2] : "";
		}

		/// <summary>Hands the connection to raw data: starts receiving (delivery paused unless accept), pending bytes first.</summary>
		public void BeginRawData(bool accept, byte[] pending) {
			BeginReceiving(accept, pending);
		}

		/// <summary>Sends the GET request (method 1) and reads the reply's head.</summary>
		public void SendRequest(int method) {
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) throw new ErrorInfo(101, "Invalid URL: " + url);
			string scheme = uri.Scheme.ToUpperInvariant();
			bool secure = scheme == SecureScheme;
			if (!secure && scheme != PlainScheme && scheme != AltPlainScheme) throw new ErrorInfo(101, "Unsupported URL scheme: " + uri.Scheme);
			int port = uri.IsDefaultPort || uri.Port < 0 ? (secure ? 443 : 80) : uri.Port;
			SetRemoteHost(uri.Host);
			SetRemotePort(port);
			SetUseTls(secure);
			ReplyHeaders.Clear();
			statusLine = "";
			replyDone = false;
			SetConnected(false, true);
			StringBuilder request = new StringBuilder();
			request.Append("GET ").Append(uri.PathAndQuery).Append(" HTTP/1.").Append(minorVersion).Append("\r\n");
			request.Append("Host: ").Append(uri.Host).Append(uri.IsDefaultPort ? "" : ":" + port).Append("\r\n");
			HeaderWriter writer = new HeaderWriter();
			WriteHandshakeHeaders(writer);
			request.Append(writer).Append("\r\n");
			Write(Encoding.ASCII.GetBytes(request.ToString()), 1);
			byte[] buffer = new byte[4096];
			while (!replyDone) {
				int n = ReadSome(buffer);
				if (n <= 0) throw new ErrorInfo(1006, "Connection closed before the reply was complete.");
				byte[] chunk = new byte[n];
				Buffer.BlockCopy(buffer, 0, chunk, 0, n);
				ReceiveData(chunk, false);
			}
			HttpHeader connection = HttpHeaders.Find(ReplyHeaders, "Connection");
			if (!keepOpen || (connection != null && connection.Value().ToLower().IndexOf("close") >= 0)) SetConnected(false, false);
		}

		/// <summary>Gathers the reply's head and parses it once complete.</summary>
		public override void ReceiveData(byte[] data, bool isLine) {
			if (replyDone) return;
			replyBuffer.Append(data);
			byte[] all = replyBuffer.ToArray();
			string text = Encoding.ASCII.GetString(all);
			int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			if (end < 0) return;
			transferred = new byte[end + 4];
			Buffer.BlockCopy(all, 0, transferred, 0, end + 4);
			rest = new byte[all.Length - end - 4];
			Buffer.BlockCopy(all, end + 4, rest, 0, rest.Length);
			replyBuffer.Remove(0, all.Length);
			statusLine = HttpHeaders.Parse(text.Substring(0, end), ReplyHeaders);
			replyDone = true;
		}

		/// <summary>Reset hook of the component.</summary>
		protected internal virtual void Initialize() {}

		/// <summary>Config() chain: the base knows no setting.</summary>
		protected internal virtual string GetProperty(ConfigReader config) {
			throw new ErrorInfo(101, "Unknown configuration setting: " + config.Name);
		}

		/// <summary>Hook for the request headers beyond the request line and Host.</summary>
		protected internal virtual void WriteHandshakeHeaders(HeaderWriter writer) {}

		/// <summary>Sends the bytes, as the protocol above HTTP frames them.</summary>
		public abstract void SendBinary(byte[] data, int offset, int length);

		/// <summary>Sends the stream's content, closing it after when close is set.</summary>
		public abstract void SendStream(MessageStream stream, bool close);

		public virtual void NotifyConnectionStatus(string connectionEvent, int statusCode, string description, string connectionId) {}
		public virtual void NotifyHeader(string field, string value) {}
		public virtual void NotifyReadyToSend() {}
		public virtual void NotifyRedirect(string location, bool[] retry) {}
		public virtual void NotifySetCookie(string name, string value, string expires, string domain, string path, bool secure) {}
	}

	/// <summary>Whether the owning component may block its caller.</summary>
	internal sealed class OwnerContext {
		public bool MayBlock() {
			return true;
		}
	}

	internal sealed class HttpHeader {
		public readonly string Name;
		private readonly string value;

		public HttpHeader(string name, string value) {
			Name = name;
			this.value = value;
		}

		/// <summary>The header's value.</summary>
		public string Value() {
			return value;
		}
	}

	internal static class HttpHeaders {
		/// <summary>The header with this name (case-insensitive), or null.</summary>
		public static HttpHeader Find(ArrayList headers, string name) {
			foreach (HttpHeader h in headers) {
				if (string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase)) return h;
			}
			return null;
		}

		/// <summary>Reads the header lines of an HTTP head into headers; returns its first line.</summary>
		public static string Parse(string head, ArrayList headers) {
			string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
			for (int i = 1; i < lines.Length; i++) {
				int colon = lines[i].IndexOf(':');
				if (colon > 0) headers.Add(new HttpHeader(lines[i].Substring(0, colon).Trim(), lines[i].Substring(colon + 1).Trim()));
			}
			return lines[0];
		}
	}

	internal static class HttpResponse {
		/// <summary>The status code, or -1 when the token is not a number.</summary>
		public static int ParseStatusCode(string code) {
			int value;
			return int.TryParse(code, out value) ? value : -1;
		}
	}

	/// <summary>Collects the text of request headers.</summary>
	internal sealed class HeaderWriter {
		private readonly StringBuilder text = new StringBuilder();

		public HeaderWriter Append(string s) {
			text.Append(s);
			return this;
		}

		public override string ToString() {
			return text.ToString();
		}
	}
}

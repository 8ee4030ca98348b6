using System;
using System.IO;
using System.Text;

namespace CertificateSelector {
	/// <summary>
	/// An RFC 6455 frame. Built with data it serializes one message, split into continuation frames
	/// of at most maxFrameSize bytes, masked with a fresh key when mask is set (client to server).
	/// Built empty it parses frames from received bytes: Parse() reads one frame, IsComplete()/IsFragment() tell whether a
	/// final or a non-final frame is complete, Opcode()/Payload()/Fragment() give the opcode, the message and the
	/// fragment. Control frames (close, ping, pong) may arrive between fragments and are kept apart.
	/// </summary>
	internal sealed class WebSocketFrame {
		private readonly int opcode;
		private readonly bool mask;
		private readonly byte[] data;
		private readonly int offset;
		private readonly int length;
		private readonly int chunk;
		private bool fin = true;

		/// <summary>Refuse unmasked frames (a server reading a client).</summary>
		internal bool RequireMask;
		/// <summary>Largest payload accepted in one frame; 0 for no limit.</summary>
		internal int MaxPayload;
		private int messageOpcode;
		private readonly MemoryStream message = new MemoryStream();
		private byte[] fragment;
		private bool final;
		private bool done;
		private bool control;
		private int controlOpcode;
		private byte[] controlPayload;

		public WebSocketFrame() {}

		public WebSocketFrame(int version, int opcode, bool mask, byte[] data, int offset, int length, int maxFrameSize) {
			this.opcode = opcode;
			this.mask = mask;
			this.data = data;
			this.offset = offset;
			this.length = length;
			chunk = maxFrameSize > 0 ? maxFrameSize : length;
		}

		/// <summary>Standard text of a close code.</summary>
		public static string CloseText(int code) {
			switch (code) {
				case 1000: return "Normal closure";
				case 1001: return "Going away";
				case 1002: return "Protocol error";
				case 1003: return "Unsupported data";
				case 1005: return "No status received";
				case 1006: return "Abnormal closure";
				case 1007: return "Invalid frame payload data";
				case 1008: return "Policy violation";
				case 1009: return "Message too big";
				case 1010: return "Mandatory extension";
				case 1011: return "Internal server error";
				default: return "";
			}
		}

		/// <summary>A close frame carrying the code and reason.</summary>
		public static WebSocketFrame CloseFrame(int version, int code, string reason, bool mask) {
			byte[] text = Encoding.UTF8.GetBytes(reason ?? "");
			byte[] payload = new byte[2 + Math.Min(text.Length, 123)];
			payload[0] = (byte) (code >> 8);
			payload[1] = (byte) code;
			Buffer.BlockCopy(text, 0, payload, 2, payload.Length - 2);
			return new WebSocketFrame(version, 8, mask, payload, 0, payload.Length, -1);
		}

		/// <summary>The bytes are valid UTF-8.</summary>
		public static bool IsUtf8(byte[] bytes, int offset, int length) {
			try {
				new UTF8Encoding(false, true).GetString(bytes, offset, length);
				return true;
			} catch (ArgumentException) {
				return false;
			}
		}

		/// <summary>Big-endian integer.</summary>
		public static long ReadBigEndian(byte[] bytes, int offset, int length) {
			long v = 0;
			for (int i = 0; i < length; i++) v = (v << 8) | bytes[offset + i];
			return v;
		}

		/// <summary>Sets FIN on the message's last frame.</summary>
		public void SetFinal(bool isFinal) {
			fin = isFinal;
		}

		/// <summary>Number of continuation frames after the first.</summary>
		public int ContinuationCount() {
			return chunk > 0 && length > chunk ? (length - 1) / chunk : 0;
		}

		/// <summary>The i-th continuation frame.</summary>
		public WebSocketFrame Continuation(int i) {
			int start = (i + 1) * chunk;
			WebSocketFrame f = new WebSocketFrame(13, 0, mask, data, offset + start, Math.Min(chunk, length - start), -1);
			f.SetFinal(fin && i == ContinuationCount() - 1);
			return f;
		}

		/// <summary>The first frame, serialized.</summary>
		public byte[] Serialize() {
			int n = Math.Min(length, chunk);
			int header = 2 + (n < 126 ? 0 : n < 65536 ? 2 : 8) + (mask ? 4 : 0);
			byte[] b = new byte[header + n];
			b[0] = (byte) ((fin && ContinuationCount() == 0 ? 0x80 : 0) | (opcode & 0x0F));
			int m = mask ? 0x80 : 0;
			int p = 2;
			if (n < 126) {
				b[1] = (byte) (m | n);
			} else if (n < 65536) {
				b[1] = (byte) (m | 126);
				b[2] = (byte) (n >> 8);
				b[3] = (byte) n;
				p = 4;
			} else {
				b[1] = (byte) (m | 127);
				for (int s = 0; s < 8; s++) b[2 + s] = (byte) ((long) n >> (56 - 8 * s));
				p = 10;
			}
			byte[] key = mask ? RandomSource.Bytes(4) : null;
			if (mask) {
				Buffer.BlockCopy(key, 0, b, p, 4);
				p += 4;
			}
			for (int i = 0; i < n; i++) b[p + i] = mask ? (byte) (data[offset + i] ^ key[i & 3]) : data[offset + i];
			return b;
		}

		/// <summary>Parses one frame at offset; returns the bytes it used, 0 when more are needed.</summary>
		public int Parse(byte[] b, int p) {
			done = false;
			int avail = b.Length - p;
			if (avail < 2) return 0;
			if ((b[p] & 0x70) != 0) throw new ErrorInfo(1002, "Reserved bits set in frame.");
			bool isFinal = (b[p] & 0x80) != 0;
			int op = b[p] & 0x0F;
			bool masked = (b[p + 1] & 0x80) != 0;
			long n = b[p + 1] & 0x7F;
			int header = 2;
			if (n == 126) {
				if (avail < 4) return 0;
				n = ReadBigEndian(b, p + 2, 2);
				header = 4;
			} else if (n == 127) {
				if (avail < 10) return 0;
				n = ReadBigEndian(b, p + 2, 8);
				header = 10;
			}
			if (RequireMask && !masked) throw new ErrorInfo(1002, "Frame from the client is not masked.");
			if (MaxPayload > 0 && n > MaxPayload) throw new ErrorInfo(1009, "Frame larger than MaxFrameSize.");
			if (masked) header += 4;
			if (avail < header + n) return 0;
			byte[] payload = new byte[n];
			for (int i = 0; i < n; i++) payload[i] = masked ? (byte) (b[p + header + i] ^ b[p + header - 4 + (i & 3)]) : b[p + header + i];
			if (op >= 8) {
				control = true;
				controlOpcode = op;
				controlPayload = payload;
			} else {
				control = false;
				if (op != 0) messageOpcode = op;
				message.Write(payload, 0, payload.Length);
				fragment = payload;
				final = isFinal;
			}
			done = true;
			return header + (int) n;
		}

		/// <summary>A final frame (or a control frame) is complete.</summary>
		public bool IsComplete() {
			return done && (control || final);
		}

		/// <summary>A non-final fragment is complete.</summary>
		public bool IsFragment() {
			return done && !control && !final;
		}

		/// <summary>Opcode of the complete frame; for fragments, the message's opcode.</summary>
		public int Opcode() {
			return control ? controlOpcode : messageOpcode;
		}

		/// <summary>Payload gathered since the last reset (the whole message when buffered).</summary>
		public byte[] Payload() {
			return control ? controlPayload : message.ToArray();
		}

		/// <summary>Payload of the last fragment.</summary>
		public byte[] Fragment() {
			return fragment;
		}

		/// <summary>Resets after a complete frame (a control frame leaves the message alone).</summary>
		public void Reset() {
			if (!control) messageOpcode = 0;
			ResetFragment();
		}

		/// <summary>Resets after a fragment, keeping the message's opcode.</summary>
		public void ResetFragment() {
			if (control) {
				control = false;
				controlPayload = null;
			} else {
				message.SetLength(0);
				fragment = null;
			}
			done = false;
		}
	}
}

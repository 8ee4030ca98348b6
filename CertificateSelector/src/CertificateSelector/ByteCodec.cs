using System;
using System.Security.Cryptography;
using System.Text;

namespace CertificateSelector {
	/// <summary>Text, base64 and hash conversions used by the WebSocket handshake and frames.</summary>
	internal static partial class ByteCodec {
		/// <summary>Base64 of the bytes.</summary>
		public static string Base64(byte[] data) {
			return Convert.ToBase64String(data);
		}

		/// <summary>ASCII bytes of a text.</summary>
		public static byte[] AsciiBytes(string text) {
			return Encoding.ASCII.GetBytes(text);
		}

		/// <summary>Hash of the bytes; algorithm 7 is SHA-1.</summary>
		public static byte[] Hash(int algorithm, byte[] data) {
			if (algorithm != 7) throw new ErrorInfo(1100, "Unsupported hash algorithm: " + algorithm);
			using (SHA1 sha = SHA1.Create()) {
				return sha.ComputeHash(data);
			}
		}

		/// <summary>UTF-8 text of a slice of the bytes.</summary>
		public static string ToText(byte[] data, int offset, int length) {
			return Encoding.UTF8.GetString(data, offset, length);
		}
	}

	internal static class RandomSource {
		private static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

		/// <summary>n cryptographically random bytes.</summary>
		public static byte[] Bytes(int n) {
			byte[] b = new byte[n];
			lock (rng) rng.GetBytes(b);
			return b;
		}
	}
}

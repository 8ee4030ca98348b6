using System;
using System.IO;
using System.Text.RegularExpressions;

namespace CertificateSelector {
	/// <summary>
	/// The library's stream: reads, writes and closes go to InnerStream. FileWriter writes a file
	/// through it, and the WebSocket client reads messages from it and writes received data to it.
	/// </summary>
	internal abstract class MessageStream {
		protected internal Stream InnerStream;

		/// <summary>Writes all the bytes.</summary>
		public void Write(byte[] data) {
			InnerStream.Write(data, 0, data.Length);
		}

		/// <summary>Reads up to count bytes; 0 at the end.</summary>
		public int Read(byte[] buffer, int offset, int count) {
			return InnerStream.Read(buffer, offset, count);
		}

		public void Close() {
			InnerStream.Close();
		}
	}

	internal static class FileOpener {
		public static Stream Open(string path, FileMode mode, FileAccess access, FileShare share) {
			return new FileStream(path, mode, access, share);
		}
	}

	/// <summary>A growable receive buffer.</summary>
	internal sealed class ByteQueue {
		private byte[] buffer = new byte[4096];
		private int count;

		/// <summary>Appends the bytes.</summary>
		public void Append(byte[] data) {
			if (count + data.Length > buffer.Length) Array.Resize(ref buffer, Math.Max(buffer.Length * 2, count + data.Length));
			Buffer.BlockCopy(data, 0, buffer, count, data.Length);
			count += data.Length;
		}

		/// <summary>A copy of the queued bytes.</summary>
		public byte[] ToArray() {
			byte[] copy = new byte[count];
			Buffer.BlockCopy(buffer, 0, copy, 0, count);
			return copy;
		}

		/// <summary>Removes n bytes at offset.</summary>
		public void Remove(int offset, int n) {
			Buffer.BlockCopy(buffer, offset + n, buffer, offset, count - offset - n);
			count -= n;
		}

		public int Count() {
			return count;
		}
	}

	/// <summary>The matches of a pattern in one input.</summary>
	internal sealed class MatchSet {
		private readonly string input;
		private readonly MatchCollection matches;

		public MatchSet(string input, MatchCollection matches) {
			this.input = input;
			this.matches = matches;
		}

		/// <summary>There is at least one match.</summary>
		public bool Success() {
			return matches.Count > 0;
		}

		/// <summary>The input with every match replaced ($1 and the like are expanded).</summary>
		public string ReplaceWith(string replacement) {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int at = 0;
			foreach (Match m in matches) {
				sb.Append(input, at, m.Index - at).Append(m.Result(replacement));
				at = m.Index + m.Length;
			}
			return sb.Append(input, at, input.Length - at).ToString();
		}
	}

	internal delegate object ValueTransform(object value);
}

/*
 * Opens a file for writing as the MessageStream's inner stream; the shorter constructors default
 * to overwriting without sharing.
 */
using System;
using System.IO;

namespace CertificateSelector {
	internal sealed class FileWriter : MessageStream {
		internal FileWriter(string path) : this(path, false) {}
		internal FileWriter(string path, bool append) : this(path, append, FileShare.None) {}
		internal FileWriter(string path, bool append, FileShare share) {
			try {
				InnerStream = FileOpener.Open(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
			} catch(Exception exc) {
				// Any opening failure surfaces as an IOException that keeps the original message
				// and cause.
				throw new IOException(exc.Message, exc);
			}
		}
	}
}

/*
 * Opens a file for writing through FileOpener and turns any failure during opening into an
 * IOException.
 */
using System;
using System.IO;
using CertificateSelector;

namespace App.Networking {
	internal sealed class FileWriter : IFileStream {
		internal FileWriter(String path) : this(path, false) { }
		/// <summary>
		/// Defaults to FileShare.None, so no other handle may open the file while this one is open.
		/// </summary>
		internal FileWriter(String path, bool append) : this(path, append, FileShare.None) { }
		internal FileWriter(String path, bool append, FileShare share) {
			try {
				// Append keeps the existing content; Create makes the file or truncates it to
				// empty.
				this.Stream = FileOpener.Open(path, append ? FileMode.Append : FileMode.Create, System.IO.FileAccess.Write, share);
			} catch (Exception e) {
				// The original exception is kept as InnerException.
				throw new IOException(e.Message,e);
			}
		}
	}
}

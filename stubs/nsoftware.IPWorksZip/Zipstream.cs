// Replacement for outside code: a gzip stream component over System.IO.Compression, with only the members the device server calls.
using System;
using System.IO;
using System.IO.Compression;

namespace nsoftware.IPWorksZip
{
    public class Zipstream : IDisposable
    {
        private GZipStream gzipStream;

        // The runtime licence belongs to the vendor's component; this replacement has none to check.
        public Zipstream(string runtimeLicense)
        {
            // The gzip stream writes compressed bytes to an in-memory buffer until disposed.
            gzipStream = new GZipStream(new MemoryStream(), CompressionMode.Compress);
        }

        public ZipstreamStreamFormats StreamFormat { get; set; }

        public void Dispose()
        {
            gzipStream?.Dispose();
            gzipStream = null;
        }
    }
}

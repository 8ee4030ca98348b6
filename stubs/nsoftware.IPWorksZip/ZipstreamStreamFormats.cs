// Replacement for outside code: the stream formats of Zipstream; only gzip is used.
namespace nsoftware.IPWorksZip
{
    public enum ZipstreamStreamFormats
    {
        sfGzip
    }
}
